/*
 * Fills the promo pack window's detail group from a pack id: car name and a rendered preview, up
 * to two currency amounts, fuel and lootbox marks, discount, store price and countdown. SetupFor
 * can be called again for another pack. When the new pack has a car, it releases the previous
 * preview texture before asking for a new one, and OnDestroy releases the last one. The buy button
 * purchases the pack that was set up most recently.
 */
using MIVEFEN.Localization;
using UnityEngine;

/// <summary>
/// The details of a starter pack in the promo pack window: what it holds (a car, currencies,
/// unlimited fuel, a lootbox), its discount, store price and time left, and the buy button.
/// </summary>
public class StarterPackGroup : MonoBehaviour
{
    public TextMesh carNameDisplay;
    public Renderer carPreview;
    public TMProFontLabel currency1Display;
    public TMProFontLabel currency2Display;
    public GameObject unlimitedFuelGroup;
    public GameObject lootboxGroup;
    public TMLocalizedLabel discountDisplay;
    public TextMesh priceDisplay;
    public TimerDisplay timerDisplay;

    private string packId;
    private RenderTexture previewTexture;

    public void SetupFor(string packId)
    {
        this.packId = packId;
        PromotionManager promoManager = PromotionManager.Instance;
        StarterPackData pack = promoManager.GetStarterPackData(packId);
        // Read once, so both currency lines use the same amount choice.
        bool betterOffer = promoManager.IsPackBetterOfferActive;

        carNameDisplay.gameObject.SetActive(pack.HasCar());
        carPreview.gameObject.SetActive(pack.HasCar());
        if (pack.HasCar())
        {
            CarData car = CarManager.Instance.GetCar(pack.carId);
            carNameDisplay.text = car.displayName;
            ReleasePreview();
            // The renderer's texture changes only when the generator calls PreviewGenerated, which
            // also keeps the texture for a later release.
            MenuControl.instance.promoPackPreviewGenerator.Generate(car.GetDescriptor(), PreviewGenerated);
        }

        // A currency the pack lacks is passed as null, which hides its label.
        SetCurrency(currency1Display, pack.HasCurrency1() ? pack.currency1 : null, betterOffer);
        SetCurrency(currency2Display, pack.HasCurrency2() ? pack.currency2 : null, betterOffer);
        unlimitedFuelGroup.SetActive(pack.HasUnlimitedFuel());
        lootboxGroup.SetActive(pack.HasLootbox());
        discountDisplay.Refresh("starter_pack_discount", pack.discountPercent.ToString());
        priceDisplay.text = StoreManager.Instance.GetPriceStringFor(packId);
        timerDisplay.Set(promoManager.SecondsUntilCurrentPackEnd);
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    private void SetCurrency(TMProFontLabel display, StarterPackData.CurrencyPack currency, bool betterOffer)
    {
        display.gameObject.SetActive(currency != null);
        if (currency != null)
        {
            // The amount depends on whether the better offer is active.
            display.SetLabelText(CurrencyText.Format(currency.type, currency.GetAmount(betterOffer)));
        }
    }

    private void PreviewGenerated(RenderTexture texture)
    {
        previewTexture = texture;
        carPreview.material.mainTexture = texture;
    }

    private void ReleasePreview()
    {
        if (previewTexture)
        {
            // Frees the render texture's memory; the reference is cleared so the same texture is
            // not released twice.
            previewTexture.Release();
            previewTexture = null;
        }
    }

    private void BuyAction()
    {
        // Without a connection no purchase starts, and a no-network popup is shown instead.
        if (Device.IsConnected())
        {
            StoreManager.Instance.PurchaseItem(packId);
        }
        else
        {
            PopupManager.CreateNoNetPopup();
        }
    }

    private void OnDestroy()
    {
        ReleasePreview();
    }
}
