/*
 * Keeps a single DebugLangButtons across scene loads: the first Awake claims instance, and later
 * copies destroy themselves.
 */
using UnityEngine;

public class DebugLangButtons : MonoBehaviour
{
    public static DebugLangButtons instance;

    public static bool show = true;

    private void Awake()
    {
        if (instance)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }
}
