using MIVEFEN.Localization;

/// <summary>
/// Offered when the current car is rated above what a race allows: race at once with the car
/// tuned down to the allowed rating, or go to the upgrades.
/// </summary>
public class QuickUpgradesWindow : Window, IEscapeBackable
{
    public TMLocalizedLabel targetTimeDisplay;
    public TMLocalizedLabel ratingDisplay;

    private int reqRating;

    public void SetTargetTime(int targetTime, int tier)
    {
        targetTimeDisplay.Refresh("quick_upgrades_target", (targetTime / 1000f).ToString("0.000", FormatHelper.numberFormatter), tier.ToString());
    }

    public void SetReqRating(int reqRating)
    {
        this.reqRating = reqRating;
        ratingDisplay.Refresh("quick_upgrades_rating", CarManager.Instance.CurrentPlayerCar.GetRating().ToString(), reqRating.ToString());
    }

    public override void Show()
    {
        base.Show();
        EscapeButtonHandler.Register(this);
    }

    public override void Hide()
    {
        base.Hide();
        EscapeButtonHandler.Deregister(this);
    }

    private void AdjustAndRaceAction()
    {
        Hide();
        MenuControl.instance.AutoAdjustAndGoRace(reqRating);
    }

    private void UpgradesAction()
    {
        Hide();
        MenuControl.instance.ShowUpgrades();
    }

    private void HideAction()
    {
        Hide();
    }

    public void EscapeButtonAction()
    {
        Hide();
    }
}
