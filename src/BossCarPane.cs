/*
 * Shows the boss car offer for a beaten tier. SetForBeatenTier must pick the offer before the pane
 * shows. WillShow fills in the name, price and stats and subscribes to purchases, and hiding or a
 * scene change unsubscribes.
 */
using UnityEngine;

/// <summary>
/// Offers the boss car of the tier just beaten, bought in the store. The offer is shown once: it
/// is marked shown when the pane closes, and a purchase opens the garage on the new car.
/// </summary>
public class BossCarPane : Pane
{
    public TextMesh carNameDisplay;
    public StatDisplayGroup statDisplay;
    public TextMesh priceDisplay;

    /// <summary>
    /// Stays null until SetForBeatenTier runs, and WillShow and ItemPurchased read it.
    /// </summary>
    private ShopData.BossCarShopItem bossCar;

    private CarShowcase Showcase
    {
        get { return MenuControl.instance.mainShowcase; }
    }

    public void SetForBeatenTier(int tier)
    {
        bossCar = GameData.instance.shopData.GetBossCar(tier);
    }

    protected override void WillShow()
    {
        base.WillShow();

        CarData car = CarManager.Instance.GetCar(bossCar.carId);
        carNameDisplay.text = car.displayName;
        priceDisplay.text = StoreManager.Instance.GetPriceStringFor(bossCar.id);
        // Removed in both WillHide and WillChangeScene, so the static event keeps no handler when
        // the scene changes without the pane hiding.
        StoreManager.ItemPurchasedEvent += ItemPurchased;

        Showcase.SetForDealer();
        // The showcase is claimed under the pane's name and released in HideFinished, after the
        // hide is done.
        Showcase.SetActive(name, true);
        Showcase.ShowCar(car.id);

        statDisplay.SetBoundsForTier(car.tier);
        statDisplay.Set(car.stats);
        // The rating is computed with a fresh UpgradeVals.
        statDisplay.SetRating(car.GetUpgradedRating(new UpgradeVals()));
    }

    protected override void WillHide()
    {
        base.WillHide();
        StoreManager.ItemPurchasedEvent -= ItemPurchased;
        PromotionManager.Instance.MarkBossCarShown();
    }

    protected override void HideFinished()
    {
        base.HideFinished();
        Showcase.SetActive(name, false);
    }

    public override void WillChangeScene()
    {
        base.WillChangeScene();
        StoreManager.ItemPurchasedEvent -= ItemPurchased;
    }

    private void ItemPurchased(string id, int dummy)
    {
        // Purchases of any other item are ignored.
        if (id == bossCar.id)
        {
            MenuControl.instance.garagePane.ForceCar(bossCar.carId);
            MenuControl.instance.ShowPane(PaneType.Garage, false);
        }
    }

    private void BuyAction()
    {
        // With no connection, no purchase starts and a no-network popup shows instead.
        if (Device.IsConnected())
        {
            StoreManager.Instance.PurchaseItem(bossCar.id);
        }
        else
        {
            PopupManager.CreateNoNetPopup();
        }
    }

    private void CloseAction()
    {
        MenuControl.instance.GoBack();
    }
}
