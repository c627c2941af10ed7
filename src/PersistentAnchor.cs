using UnityEngine;

/// <summary>
/// The root that managers live under; it is kept across scene loads.
/// </summary>
public static class PersistentAnchor
{
    private static Transform anchor;

    public static Transform Get()
    {
        if (!anchor)
        {
            GameObject anchorObject = new GameObject("PersistentAnchor");
            Object.DontDestroyOnLoad(anchorObject);
            anchor = anchorObject.transform;
        }
        return anchor;
    }
}
