using UnityEngine;

/// <summary>
/// Creates objects from scripts and prefabs and returns the component the caller wants of them.
/// </summary>
public static class CreationHelper
{
    /// <summary>
    /// A new object named after T, holding a T, under parent.
    /// </summary>
    public static T SpawnScriptInstance<T>(Transform parent) where T : Component
    {
        GameObject spawned = new GameObject(typeof(T).Name);
        spawned.transform.parent = parent;
        return spawned.AddComponent<T>();
    }

    public static T Spawn<T>(string prefabPath) where T : Component
    {
        return Spawn<T>(Resources.Load<GameObject>(prefabPath), Vector3.zero);
    }

    public static T Spawn<T>(Object prefab, Vector3 position) where T : Component
    {
        GameObject spawned = InstantiateObject(prefab);
        spawned.transform.position = position;
        return spawned.GetComponent<T>();
    }

    public static T SpawnLocal<T>(string prefabPath, Transform parent, Vector3 localPosition) where T : Component
    {
        return SpawnLocal<T>(Resources.Load<GameObject>(prefabPath), parent, localPosition);
    }

    public static T SpawnLocal<T>(Object prefab, Transform parent, Vector3 localPosition = default(Vector3)) where T : Component
    {
        return SpawnLocal(prefab, parent, localPosition).GetComponent<T>();
    }

    public static GameObject SpawnLocal(Object prefab, Transform parent, Vector3 localPosition)
    {
        GameObject spawned = InstantiateObject(prefab);
        spawned.transform.parent = parent;
        spawned.transform.localPosition = localPosition;
        return spawned;
    }

    /// <summary>
    /// A prefab may be given as its GameObject or as a component on it.
    /// </summary>
    private static GameObject InstantiateObject(Object prefab)
    {
        Object clone = Object.Instantiate(prefab);
        GameObject cloneObject = clone as GameObject;
        return cloneObject != null ? cloneObject : ((Component) clone).gameObject;
    }
}
