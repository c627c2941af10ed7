using System;
using MIVEFEN.Localization;
using UnityEngine;

/// <summary>
/// The map's bar about the chosen race: its name and description, reward, fuel cost, how hard it
/// is for the current car, the ladder position (with the tier's ranking a tap away for ranking
/// races) and, for street races, the rank to race at. For a locked tier it shows the boss to beat
/// instead.
/// </summary>
public class RaceInfoBar : MonoBehaviour
{
    public int currentTier;

    public MapPane control;

    public TMLocalizedLabel nameDisplay;
    public TMLocalizedLabel descriptionDisplay;
    public TMProFontLabel rewardDisplay;
    public TextMesh fuelCostDisplay;
    public TMLocalizedLabel difficultyDisplay;
    public TMLocalizedLabel positionDisplay;
    public GameObject rankingButton;
    public GameObject rankGroup;
    public TMLocalizedLabel rankDisplay;

    public TMLocalizedLabel lockedDisplay;
    public SpriteRenderer bossPic;

    private Func<RaceData> currentRaceGetter;
    private bool locked;

    public void SetForUnlocked()
    {
        SetLocked(false);
        Refresh();
    }

    /// <summary>
    /// A tier opens when the boss of the tier before it is beaten.
    /// </summary>
    public void SetForLocked(int tier, string bossPicId)
    {
        SetLocked(true);
        lockedDisplay.Refresh("map_tier_locked", (tier - 1).ToString());
        bossPic.sprite = MenuSprites.GetBigCharacterSprite(bossPicId);
    }

    private void SetLocked(bool locked)
    {
        this.locked = locked;
        nameDisplay.gameObject.SetActive(!locked);
        descriptionDisplay.gameObject.SetActive(!locked);
        rewardDisplay.gameObject.SetActive(!locked);
        fuelCostDisplay.gameObject.SetActive(!locked);
        lockedDisplay.gameObject.SetActive(locked);
        bossPic.gameObject.SetActive(locked);
        if (locked)
        {
            difficultyDisplay.gameObject.SetActive(false);
            positionDisplay.gameObject.SetActive(false);
            rankingButton.SetActive(false);
            rankGroup.SetActive(false);
            rankDisplay.gameObject.SetActive(false);
        }
    }

    public void LoadRace<T>(RaceGroup<T> group) where T : RaceData, new()
    {
        currentRaceGetter = () => group.GetCurrentRace();
        rankingButton.SetActive(group is InfluenceRaceGroup);
        rankGroup.SetActive(group is ZoneRaceGroup);
        rankDisplay.gameObject.SetActive(group is ZoneRaceGroup);
        Refresh();
    }

    public void Refresh()
    {
        if (currentRaceGetter == null || locked)
        {
            return;
        }

        RaceData race = currentRaceGetter();
        nameDisplay.Refresh(race.NameId);
        descriptionDisplay.Refresh(race.DescriptionId);

        rewardDisplay.SetLabelText(CurrencyText.Format(race.winReward));
        fuelCostDisplay.text = race.fuelCost.ToString();

        // A daily race is run in the criminal's car, not the player's, so it has no rating for it.
        PlayerCar playerCar = CarManager.Instance.CurrentPlayerCar;
        bool rated = playerCar != null && race.targetTime > 0 && race.Variant != RaceVariant.Daily;
        difficultyDisplay.gameObject.SetActive(rated);
        if (rated)
        {
            RaceDifficulty difficulty = RaceManager.Instance.CalcRelativeDifficultyByTime(race.Tier, race.targetTime, playerCar.GetParams(true).GetSimTime(false));
            difficultyDisplay.Refresh("difficulty_" + difficulty.ToString().ToLowerInvariant());
        }

        bool hasPosition = race.Variant != RaceVariant.Zone && race.Variant != RaceVariant.Daily;
        positionDisplay.gameObject.SetActive(hasPosition);
        if (hasPosition)
        {
            positionDisplay.Refresh("map_position", RaceManager.Instance.GetTierData(race.Tier).GetPositionInRace(race.Variant).ToString());
        }

        ZoneRaceData zoneRace = race as ZoneRaceData;
        if (zoneRace != null)
        {
            rankDisplay.Refresh("map_rank_" + zoneRace.rank.ToString().ToLowerInvariant());
        }
    }

    private void RankingAction()
    {
        RankingWindow window = MultiplayerController.CanUseMultiplayer() ? MenuControl.instance.rankingWindowMultiplayer : MenuControl.instance.rankingWindow;
        window.ShowFor(currentTier);
    }

    private void LowRankAction()
    {
        control.ZoneRankChosen(ZoneRaceData.Rank.Low);
    }

    private void MediumRankAction()
    {
        control.ZoneRankChosen(ZoneRaceData.Rank.Medium);
    }

    private void HighRankAction()
    {
        control.ZoneRankChosen(ZoneRaceData.Rank.High);
    }
}
