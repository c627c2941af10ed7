using MIVEFEN.Localization;
using UnityEngine;

/// <summary>
/// A lootbox for sale on the shop's lootbox page: its name and its price at the player's tier, or
/// for a time box the countdown until it is free again. Buying goes through the shop pane.
/// </summary>
public class LootboxShopItem : MonoBehaviour
{
    private const string PrefabPath = "Prefabs/LootboxShopItem";

    public string lootboxId;
    public bool isSpecialOffer;
    private ShopPane control;

    [SerializeField] protected TMProLocalizedLabel nameDisplay;
    [SerializeField] private TMProFontLabel priceDisplay;
    [SerializeField] private TimerDisplay claimTimer;

    public static LootboxShopItem Create(Transform parent, Vector3 localPosition)
    {
        return CreationHelper.SpawnLocal<LootboxShopItem>(PrefabPath, parent, localPosition);
    }

    public void Setup(ShopPane control, string lootboxId, bool isSpecialOffer)
    {
        this.control = control;
        this.lootboxId = lootboxId;
        this.isSpecialOffer = isSpecialOffer;
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    /// <summary>
    /// A special offer is named and timed by its own item; here it only gets its offer price.
    /// </summary>
    public virtual void Refresh()
    {
        LootboxData data = LootboxManager.Instance.GetLootboxData(lootboxId);
        int tier = RaceManager.Instance.ClampedUnlockedTier;
        claimTimer.SetActive(false);

        if (isSpecialOffer)
        {
            priceDisplay.SetLabelText(CurrencyText.Format(CurrencyType.Premium, PromotionManager.Instance.GetActiveSpecialLootboxOffer().GetData().priceHard));
            return;
        }

        nameDisplay.Refresh("box_" + lootboxId);
        switch (data.reqCurrencyType)
        {
            case LootboxPurchaseCurrency.CurrencySoft:
                priceDisplay.SetLabelText(CurrencyText.Format(CurrencyType.Cash, data.GetCost(tier)));
                break;
            case LootboxPurchaseCurrency.CurrencyPremium:
                priceDisplay.SetLabelText(CurrencyText.Format(CurrencyType.Premium, data.GetCost(tier)));
                break;
            case LootboxPurchaseCurrency.CurrencyVersus:
                priceDisplay.SetLabelText(CurrencyText.Format(CurrencyType.Versus, data.GetCost(tier)));
                break;
            case LootboxPurchaseCurrency.Time:
                int seconds = LootboxManager.Instance.GetSecondsUntilLootboxClaim(lootboxId, tier);
                priceDisplay.SetLabelText(LocalizationManager.GetText(seconds > 0 ? "lootbox_free_in" : "lootbox_free"));
                if (seconds > 0)
                {
                    claimTimer.Set(seconds);
                }
                break;
        }
    }

    private void BuyAction()
    {
        control.BuyLootbox(lootboxId, isSpecialOffer);
    }
}
