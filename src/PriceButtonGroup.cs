using UnityEngine;

/// <summary>
/// The buy buttons of a price: one for cash and one for premium currency. A currency the price
/// does not ask for has no button, and a lone button moves to the middle. A free price shows the
/// cash button at 0.
/// </summary>
public class PriceButtonGroup : MonoBehaviour
{
    public Transform cashButton;
    public TextMesh cashPriceDisplay;
    public Transform premiumButton;
    public TextMesh premiumPriceDisplay;

    private float cashButtonX;
    private float premiumButtonX;

    public void Init()
    {
        cashButtonX = cashButton.localPosition.x;
        premiumButtonX = premiumButton.localPosition.x;
    }

    public void SetPrice(Price price)
    {
        int cash = price.GetCurrency(CurrencyType.Cash);
        int premium = price.GetCurrency(CurrencyType.Premium);
        bool showCash = cash > 0 || premium <= 0;
        bool showPremium = premium > 0;

        cashButton.gameObject.SetActive(showCash);
        premiumButton.gameObject.SetActive(showPremium);
        cashPriceDisplay.text = cash.ToString("n0", FormatHelper.numberFormatter);
        premiumPriceDisplay.text = premium.ToString("n0", FormatHelper.numberFormatter);
        cashButton.SetLocalPositionX(showPremium ? cashButtonX : 0f);
        premiumButton.SetLocalPositionX(showCash ? premiumButtonX : 0f);
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }
}
