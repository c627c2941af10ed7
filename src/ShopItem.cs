/*
 * Fills in one shop entry from a ShopData.Item: a localized title, an amount in one of three
 * currencies with its icon, an optional free bonus line and a store price on the button. Setup
 * must run before RefreshIAPPrices or ButtonAction, because it sets itemId and the owning
 * ShopPage. A click is passed up to that page.
 */
using UnityEngine;

public class ShopItem : MonoBehaviour
{
    public enum Variant
    {
        Other,
        Gold,
        Cash,
        Versus
    }

    private ShopPage control;

    public MIVEFEN.Localization.TMLocalizedLabel labelDisplay;

    public TextMesh rewardDisplay;

    public SpriteRenderer rewardIcon;

    public TextMesh buttonLabel;

    public string itemId;

    public MIVEFEN.Localization.TMProFontLabel rewardDisplayNew;

    public GameObject freeGroup;

    public SpriteRenderer freeIcon;

    public MIVEFEN.Localization.TMProLocalizedLabel freeDisplay;

    public MenuButton button;

    public void Setup(ShopPage control, ShopData.Item item, Roller roller)
    {
        this.control = control;
        this.labelDisplay.Refresh(item.titleId);
        this.itemId = item.id;
        string freeDispCurrency = null;
        int rewardValue = 0;
        int freeValue = 0;

        // Cash and Premium are checked one by one. Any other currency type takes the Versus
        // fields, tag and icon.
        if (item.type == CurrencyType.Cash)
        {
            freeDispCurrency = "[cash]";
            rewardValue = item.amount.Cash;
            freeValue = item.freeAmount.Cash;
            this.rewardIcon.sprite = MenuSprites.Instance.GetCurrencyIcon(MenuSprites.CurrencySpriteType.CashColor);
        }
        else if (item.type == CurrencyType.Premium)
        {
            freeDispCurrency = "[gowh]";
            rewardValue = item.amount.PremiumCurrency;
            freeValue = item.freeAmount.PremiumCurrency;
            this.rewardIcon.sprite = MenuSprites.Instance.GetCurrencyIcon(MenuSprites.CurrencySpriteType.PremiumColor);
        }
        else
        {
            freeDispCurrency = "[vswh]";
            rewardValue = item.amount.VersusCurrency;
            freeValue = item.freeAmount.VersusCurrency;
            this.rewardIcon.sprite = MenuSprites.Instance.GetCurrencyIcon(MenuSprites.CurrencySpriteType.VersusColor);
        }
        
        this.rewardDisplay.text = rewardValue.ToString("n0", FormatHelper.numberFormatter);
        // The icon moves left as the amount text gets longer. "1,000" has length 5, so t = 4/7 ≈
        // 0.57 and x ≈ -59.6. Mathf.Lerp clamps t, so 9 or more characters give -95 and 2 or fewer
        // give -33.
        this.rewardIcon.transform.SetLocalPositionX(Mathf.Lerp(-95, -33, (9 - this.rewardDisplay.text.Length) / 7f));
        this.RefreshIAPPrices();

        // A free amount of zero hides the bonus line. Otherwise the label's own localization id is
        // filled with the currency tag and the formatted amount.
        if (freeValue == 0)
            this.freeGroup.SetActive(false);
        else
        {
            this.freeGroup.SetActive(true);
            this.freeDisplay.Refresh(this.freeDisplay.localizationId, new string[]
            {
                freeDispCurrency,
                freeValue.ToString("n0", FormatHelper.numberFormatter)
            });
        }
        // The button is handed the page's roller.
        this.button.roller = roller;
    }

    /// <summary>
    /// The price text comes from StoreManager, looked up by itemId. It can be run again later,
    /// through ShopPage, when store prices change.
    /// </summary>
    public void RefreshIAPPrices()
    {
        this.buttonLabel.text = StoreManager.Instance.GetPriceStringFor(this.itemId);
    }

    public void ButtonAction()
    {
        
        this.control.ItemClicked(this);
    }
}
