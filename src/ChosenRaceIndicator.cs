using UnityEngine;

/// <summary>
/// The marker that sits on the race item chosen on the map.
/// </summary>
public class ChosenRaceIndicator : MonoBehaviour
{
    public void SetItem(Transform item)
    {
        transform.parent = item.parent;
        transform.position = item.position;
        gameObject.SetActive(true);
    }
}
