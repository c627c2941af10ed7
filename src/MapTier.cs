/*
 * Builds one tier's map page and keeps it in step with the player's unlock progress. Init must run
 * first, because CreateItem hands the stored control to every RaceMapItem it makes. CreateItems
 * then makes seven race items, one per MapItem.Type, from the tier data, places the mechanic and
 * versus objects, and refreshes. Refresh and GetRaceItem both work on the raceItems dictionary
 * that CreateItems fills.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One tier page of the map: an item for each race group of the tier, placed by the group's map
/// data, and the tier's mechanic and versus spots.
/// </summary>
public class MapTier : MonoBehaviour
{
    public Transform itemParent;
    public GameObject mechanicItem;
    public GameObject versusItem;

    private MapPane control;
    private RaceTier tierData;
    /// <summary>
    /// Keyed by item type and filled only by CreateItem, so GetRaceItem throws KeyNotFoundException
    /// for a type asked for before CreateItems has run.
    /// </summary>
    private Dictionary<MapItem.Type, RaceMapItem> raceItems = new Dictionary<MapItem.Type, RaceMapItem>();

    public void Init(MapPane control)
    {
        this.control = control;
    }

    public void CreateItems(RaceTier tierData)
    {
        this.tierData = tierData;

        CreateItem(MapItem.Type.RaceZone, tierData.zoneRaceGroup);
        CreateItem(MapItem.Type.RaceInfluence, tierData.influenceRaceGroup);
        CreateItem(MapItem.Type.RaceBoss, tierData.bossRaceGroup);
        CreateItem(MapItem.Type.RaceModified, tierData.modifiedGroup);
        CreateItem(MapItem.Type.RaceDaily, tierData.dailyRaceGroup);
        CreateItem(MapItem.Type.RaceLimited, tierData.limitedRaceGroup);
        CreateItem(MapItem.Type.RaceMaster, tierData.masterRaceGroup);

        mechanicItem.transform.localPosition = tierData.mechanicPosition;
        mechanicItem.transform.localScale = Vector3.one * tierData.mechanicScale;
        versusItem.transform.localPosition = tierData.versusPosition;
        versusItem.transform.localScale = Vector3.one * tierData.versusScale;

        Refresh();
    }

    public RaceMapItem GetRaceItem(MapItem.Type type)
    {
        return raceItems[type];
    }

    /// <summary>
    /// Shows the items of the groups the player has unlocked; modified, limited and master races
    /// also wait for the tier unlocks that open those modes.
    /// </summary>
    public void Refresh()
    {
        // Refresh can be called before CreateItems, when there is no tier data and no items to
        // update yet.
        if (tierData == null)
        {
            return;
        }

        RaceManager raceManager = RaceManager.Instance;
        // Tiers compare by number: with UnlockedTier 2, tier 2 counts as unlocked and tier 3 as
        // locked.
        bool tierUnlocked = tierData.Tier <= raceManager.UnlockedTier;

        RefreshItem(MapItem.Type.RaceZone, tierData.zoneRaceGroup, tierUnlocked);
        RefreshItem(MapItem.Type.RaceInfluence, tierData.influenceRaceGroup, tierUnlocked);
        RefreshItem(MapItem.Type.RaceBoss, tierData.bossRaceGroup, tierUnlocked);
        RefreshItem(MapItem.Type.RaceModified, tierData.modifiedGroup, tierUnlocked && raceManager.IsModifiedUnlocked());
        RefreshItem(MapItem.Type.RaceDaily, tierData.dailyRaceGroup, tierUnlocked);
        RefreshItem(MapItem.Type.RaceLimited, tierData.limitedRaceGroup, tierUnlocked && raceManager.IsLimitedUnlocked());
        // The master item needs UnlockedTier 6 or more; with UnlockedTier 5 it stays locked even
        // on an unlocked tier.
        RefreshItem(MapItem.Type.RaceMaster, tierData.masterRaceGroup, tierUnlocked && raceManager.UnlockedTier > 5);

        mechanicItem.SetActive(tierUnlocked && tierData.MechanicUnlocked);
        versusItem.SetActive(tierUnlocked && VersusManager.Instance.modeEnabled);
    }

    private void CreateItem<T>(MapItem.Type type, RaceGroup<T> group) where T : RaceData, new()
    {
        RaceMapItem item = RaceMapItem.Create(control, type, itemParent);
        item.Place(group.MapNameId, group.mapPosition, group.mapScale);
        raceItems[type] = item;
    }

    private void RefreshItem<T>(MapItem.Type type, RaceGroup<T> group, bool unlocked) where T : RaceData, new()
    {
        // An item counts as unlocked only when both its tier gate and its own group are unlocked.
        // Whether the group can be raced and its picture id are passed on separately.
        raceItems[type].SetState(unlocked && group.IsUnlocked, group.CanRace(), group.MapPicId);
    }

    private void MechanicAction()
    {
        MenuControl.instance.ShowMechanic();
    }

    private void VersusAction()
    {
        MenuControl.instance.ShowVersus(tierData.Tier);
    }
}
