using System;
using MIVEFEN.Localization;
using UnityEngine;

/// <summary>
/// A list row that is a button: a name, an icon and the id it reports when pressed.
/// </summary>
public class ButtonListItem : MonoBehaviour
{
    public string itemId;
    public TMLocalizedLabel nameDisplay;
    public SpriteRenderer iconRenderer;

    private Action<string> onPressed;

    public void SetPressedAction(Action<string> onPressed)
    {
        this.onPressed = onPressed;
    }

    private void PressedAction()
    {
        if (onPressed != null)
        {
            onPressed(itemId);
        }
    }
}
