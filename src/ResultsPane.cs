using MIVEFEN.Localization;
using UnityEngine;

/// <summary>
/// The result of the race just run: won or lost, the player's time (marked when it is a new best)
/// and the reward it paid; after a win the rater may ask for a rating. Continuing offers a pending
/// boss car first, else goes back.
/// </summary>
public class ResultsPane : Pane
{
    public bool isPlayerBest;

    public TMLocalizedLabel outcomeDisplay;
    public TextMesh timeDisplay;
    public GameObject bestTimeMark;
    public TMProFontLabel rewardDisplay;

    private Race race;

    /// <summary>
    /// Runs as the menu starts, before the race it returned from is cleared.
    /// </summary>
    public override void Init()
    {
        base.Init();
        race = Race.current;
    }

    protected override void WillShow()
    {
        base.WillShow();

        outcomeDisplay.Refresh(race.HasPlayerWon() ? "results_won" : "results_lost");
        timeDisplay.text = (race.playerResult.timeMillis / 1000f).ToString("0.000", FormatHelper.numberFormatter) + " s";
        bestTimeMark.SetActive(isPlayerBest);
        rewardDisplay.SetLabelText(CurrencyText.Format(race.GetTotalReward()));

        if (race.HasPlayerWon())
        {
            MenuControl.instance.raterWindow.TryShow();
        }
    }

    /// <summary>
    /// The reward was added without a refresh; the top bar counts it in now, then any level it
    /// completed is awarded.
    /// </summary>
    protected override void ShowFinished()
    {
        base.ShowFinished();
        PlayerData.Refresh();
        MenuControl.instance.AwardPendingLevels();
    }

    protected override void HideFinished()
    {
        base.HideFinished();
        isPlayerBest = false;
    }

    private void ContinueAction()
    {
        if (PromotionManager.Instance.PendingBossCarTier.HasValue)
        {
            MenuControl.instance.ShowPendingBossCar();
            // The offer takes the results' place, so closing it does not show them again.
            MenuControl.instance.RemovePane(PaneType.Results);
        }
        else
        {
            MenuControl.instance.GoBack();
        }
    }
}
