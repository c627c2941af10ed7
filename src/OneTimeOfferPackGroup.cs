using MIVEFEN.Localization;
using UnityEngine;

/// <summary>
/// The details of an activated one-time offer in the promo pack window: its lootbox and other
/// rewards, store price and time left, and the buy button.
/// </summary>
public class OneTimeOfferPackGroup : MonoBehaviour
{
    public GameObject lootboxGroup;
    public TMProFontLabel rewardDisplay;
    public TextMesh priceDisplay;
    public TimerDisplay timerDisplay;

    private string offerId;

    public void SetupFor(string offerId)
    {
        this.offerId = offerId;
        PromotionManager promoManager = PromotionManager.Instance;
        OneTimeOfferData offer = promoManager.GetOneTimeOfferData(offerId);

        lootboxGroup.SetActive(offer.HasLootbox());
        rewardDisplay.gameObject.SetActive(offer.HasOtherReward());
        if (offer.HasOtherReward())
        {
            rewardDisplay.SetLabelText(CurrencyText.Format(offer.otherReward));
        }
        priceDisplay.text = StoreManager.Instance.GetPriceStringFor(offerId);

        PromotionManager.OneTimeOfferStatus status = promoManager.GetActivatedOneTimeOffers().Find(o => o.id == offerId);
        timerDisplay.Set(status != null ? status.GetSecondsUntilEnd() : 0);
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    private void BuyAction()
    {
        if (Device.IsConnected())
        {
            StoreManager.Instance.PurchaseItem(offerId);
        }
        else
        {
            PopupManager.CreateNoNetPopup();
        }
    }
}
