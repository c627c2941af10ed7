using MIVEFEN.Localization;
using UnityEngine;

/// <summary>
/// The tier header of the map: the tier's name and lock state, and arrows that step to the
/// neighbouring tiers.
/// </summary>
public class MapTierDisplay : MonoBehaviour
{
    public MapPane control;
    public TMLocalizedLabel tierLabel;
    public GameObject lockedMark;
    public GameObject previousArrow;
    public GameObject nextArrow;

    private int tierCount;
    private int currentTier;

    public void Init()
    {
        tierCount = RaceManager.Instance.TierCount;
    }

    public void SetTier(int tier)
    {
        currentTier = tier;
        tierLabel.Refresh("map_tier", tier.ToString());
        lockedMark.SetActive(tier > RaceManager.Instance.UnlockedTier);
        previousArrow.SetActive(tier > 1);
        nextArrow.SetActive(tier < tierCount);
    }

    private void PreviousTierAction()
    {
        if (currentTier > 1)
        {
            control.TierChanged(currentTier - 1);
        }
    }

    private void NextTierAction()
    {
        if (currentTier < tierCount)
        {
            control.TierChanged(currentTier + 1);
        }
    }
}
