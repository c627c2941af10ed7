using MIVEFEN.Localization;
using UnityEngine;

/// <summary>
/// The reward for coming back today: which day of the run it is, what it gives, and the button
/// that claims it; once claimed it says to come back tomorrow.
/// </summary>
public class DailyRewardsPane : Pane
{
    public TMLocalizedLabel dayDisplay;
    public TMProFontLabel rewardDisplay;
    public TMLocalizedLabel itemDisplay;
    public GameObject claimButton;
    public GameObject claimedGroup;

    protected override void WillShow()
    {
        base.WillShow();
        Refresh();
    }

    public override void Refresh()
    {
        base.Refresh();
        DailyRewardsManager manager = DailyRewardsManager.Instance;
        DailyRewardData reward = manager.Rewards[manager.CurrentDay];

        dayDisplay.Refresh("daily_reward_day", (manager.CurrentDay + 1).ToString());
        rewardDisplay.SetLabelText(CurrencyText.Format(reward.reward));
        itemDisplay.gameObject.SetActive(!string.IsNullOrEmpty(reward.itemId));
        if (!string.IsNullOrEmpty(reward.itemId))
        {
            itemDisplay.Refresh("daily_reward_item", reward.itemQuantity.ToString(), reward.itemId);
        }

        bool canClaim = manager.CanClaimForToday();
        claimButton.SetActive(canClaim);
        claimedGroup.SetActive(!canClaim);
    }

    private void ClaimAction()
    {
        if (DailyRewardsManager.Instance.ClaimForToday())
        {
            MenuAudio.instance.PlayGratification();
            Refresh();
        }
    }
}
