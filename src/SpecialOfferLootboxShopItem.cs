/*
 * A lootbox shop item that also shows a countdown to the end of the special offer. Each Refresh
 * reads the remaining seconds from PromotionManager, or uses 0 when no offer is active, and a
 * repeating one-second TickDown updates the label.
 */
using MIVEFEN.Localization;
using UnityEngine;

public class SpecialOfferLootboxShopItem : LootboxShopItem
{
    [SerializeField] private TMProLocalizedLabel timerDisplay;
    private int secondsRemaining;

    public override void Refresh()
    {
        base.Refresh();
        RefreshTime();
    }

    private void RefreshTime()
    {
        if (PromotionManager.Instance.IsSpecialLootboxOfferActive())
        {
            var status = PromotionManager.Instance.GetActiveSpecialLootboxOffer();
            SetTime(status.GetSecondsUntilEnd());
        }
        else
        {
            SetTime(0);
        }
    }

    public void SetTime(int seconds)
    {
        secondsRemaining = seconds;
        // TickDown is set to run each second after a one-second delay, and one tick also runs at
        // once. That means SetTime(60) shows 59 right away.
        this.ReinvokeRepeating(TickDown, 1, 1);
        TickDown();
    }

    private void TickDown()
    {
        secondsRemaining--;
        // The count stops at 0 and the repeating tick is cancelled. SetTime(0) therefore shows 0
        // and never schedules any more ticks.
        if (secondsRemaining < 0)
        {
            secondsRemaining = 0;
            this.CancelInvoke(TickDown);
        }

        timerDisplay.RefreshParams(FormatHelper.FormatSeconds(secondsRemaining));
    }

    public void SetLootboxNameForTier(int tier)
    {
        // The tier is added to a fixed localization key, so tier 3 looks up "box_tier_normal_3".
        nameDisplay.Refresh("box_tier_normal_" + tier);
    }
}
