/*
 * Keeps a stack of back handlers: Register moves a handler to the top, even if it is already
 * listed, and Deregister removes it. Init spawns a listener on the persistent anchor that calls
 * only the top handler on each Escape press, and does nothing when the stack is empty.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sends the device's back key to the handler registered last.
/// </summary>
public static class EscapeButtonHandler
{
    private static readonly List<IEscapeBackable> backables = new List<IEscapeBackable>();

    public static void Init()
    {
        CreationHelper.SpawnScriptInstance<BackKeyListener>(PersistentAnchor.Get());
    }

    public static void Register(IEscapeBackable backable)
    {
        // Removing first prevents duplicates and moves a re-registered handler to the top.
        backables.Remove(backable);
        backables.Add(backable);
    }

    public static void Deregister(IEscapeBackable backable)
    {
        backables.Remove(backable);
    }

    private class BackKeyListener : MonoBehaviour
    {
        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape) && backables.Count > 0)
            {
                backables[backables.Count - 1].EscapeButtonAction();
            }
        }
    }
}
