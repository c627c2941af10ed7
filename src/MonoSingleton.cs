using System;
using UnityEngine;

/// <summary>
/// MonoBehaviour base class that follows the singleton pattern.
/// The instance is looked up or created on first access to Instance.
/// </summary>
/// <typeparam name="T"></typeparam>
public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    private static T instance = null;

    private static bool applicationIsQuitting = false;

    /// <summary>
    /// Returns null once any instance has been destroyed, so no new instance is created during
    /// shutdown.
    /// </summary>
    public static T Instance
    {
        get
        {
            if (!instance && !applicationIsQuitting)
            {
                Create();
            }
            return instance;
        }
    }

    public static bool HasInstance()
    {
        return instance;
    }

    /// <summary>
    /// First reuses a scene object named "."+type name, then creates one. DontSave keeps the
    /// created object out of saved scenes.
    /// </summary>
    public static void Create()
    {
        if (instance)
        {
            return;
        }

        ConnectInstanceIfExists();
        if (instance)
        {
            return;
        }

        GameObject instanceObject = new GameObject(GetObjectName());

        instance = instanceObject.AddComponent<T>();
        // Init runs only for instances created here, not for ones found by
        // ConnectInstanceIfExists.
        instance.Init();

        instanceObject.hideFlags = HideFlags.DontSave;
    }

    public static void ConnectInstanceIfExists()
    {
        GameObject instanceGO = GameObject.Find(GetObjectName());
        if (instanceGO)
        {
            instance = instanceGO.GetComponent<T>();
        }
    }

    public void SetParent(Transform parent)
    {
        if (instance)
        {
            instance.transform.parent = parent;
        }
    }

    protected virtual void Init()
    {
    }

    private static string GetName()
    {
        return typeof(T).Name;
    }

    private static string GetObjectName()
    {
        return "." + GetName();
    }

    protected static string GetTag()
    {
        return String.Format("[{0}] ", GetName());
    }

    /// <summary>
    /// Any destroyed instance marks the application as quitting. After that, Instance never creates
    /// a new one again.
    /// </summary>
    private void OnDestroy()
    {
        OnDestroyInternal();
    }

    /// <summary>
    /// Called by Unity whenever an object is destroyed (not only the manager instance...).
    /// Watch out with inheritance. Be sure to do calls to parent's OnDestroy if you override this.
    /// Good practice: clean up delegate subscriptions here.
    /// </summary>
    protected virtual void OnDestroyInternal()
    {
        applicationIsQuitting = true;
    }
}
