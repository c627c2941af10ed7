using UnityEngine;

/// <summary>
/// An item placed on a map tier. Type names the race group the item stands for.
/// </summary>
public class MapItem : MonoBehaviour
{
    public enum Type
    {
        RaceZone,
        RaceInfluence,
        RaceBoss,
        RaceModified,
        RaceDaily,
        RaceLimited,
        RaceMaster
    }

    public Type type;

    public bool IsActive()
    {
        return gameObject.activeSelf;
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }
}
