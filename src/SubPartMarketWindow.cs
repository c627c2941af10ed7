/*
 * Lists the player's items that resolve to a sub-part in the picker and sells the focused one, one
 * piece per press, for its sellPriceSoft in cash. Show registers escape handling and subscribes to
 * picker focus changes, and Hide undoes both.
 */
using MIVEFEN.Localization;

/// <summary>
/// The sub-part market: lists every sub-part the player owns and sells the chosen one, a piece at
/// a time, for its soft-currency price.
/// </summary>
public class SubPartMarketWindow : Window, IEscapeBackable
{
    public SubPartPicker picker;
    public TMProFontLabel sellPriceDisplay;
    public MenuButton sellButton;

    public override void Show()
    {
        base.Show();
        EscapeButtonHandler.Register(this);
        picker.FocusChangedEvent += RefreshSellButton;
        RefreshParts();
    }

    public override void Hide()
    {
        base.Hide();
        EscapeButtonHandler.Deregister(this);
        picker.FocusChangedEvent -= RefreshSellButton;
    }

    private void RefreshParts()
    {
        // OpenFor clears the focus, so after a sale the sell button hides until another part is
        // pressed.
        picker.OpenFor(PlayerData.GetItems(item => CarManager.Instance.GetSubPart(item.id) != null));
        RefreshSellButton();
    }

    private void RefreshSellButton()
    {
        SubPart part = picker.GetFirstFocusedSubPart();
        sellButton.SetActive(part != null);
        if (part != null)
        {
            sellPriceDisplay.SetLabelText(CurrencyText.Format(CurrencyType.Cash, part.sellPriceSoft));
        }
    }

    private void SellAction()
    {
        SubPart part = picker.GetFirstFocusedSubPart();
        // Cash is added only when a piece was actually removed, so a failed removal pays nothing.
        if (part != null && PlayerData.TryRemoveItem(part.invId, 1))
        {
            PlayerData.AddCurrency(CurrencyType.Cash, part.sellPriceSoft);
            RefreshParts();
        }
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
