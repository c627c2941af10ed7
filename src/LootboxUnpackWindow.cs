/*
 * Holds the unpacked box and a count of the drops shown. Show resets the count, sets the title and
 * reveals the first drop, and each Next reveals one more. The Next button stays until the last
 * drop is out, then Close takes its place. While the window is shown it is registered for the back
 * key, which closes it the same way Close does and reports the finished opening to analytics.
 */
using MIVEFEN.Localization;

/// <summary>
/// Opens a lootbox that was just awarded: its drops are revealed one at a time, each with its
/// rarity, and closing the window ends the opening.
/// </summary>
public class LootboxUnpackWindow : Window, IEscapeBackable
{
    public TMLocalizedLabel titleDisplay;
    public TMProFontLabel dropDisplay;
    public TMLocalizedLabel rarityDisplay;
    public TMLocalizedLabel countDisplay;
    public MenuButton nextButton;
    public MenuButton closeButton;

    private UnpackedLootbox lootbox;
    /// <summary>
    /// The index of the next drop to reveal, which is also the number shown so far.
    /// </summary>
    private int shownDrops;

    public void Show(UnpackedLootbox lootbox)
    {
        this.lootbox = lootbox;
        shownDrops = 0;
        titleDisplay.Refresh("box_" + lootbox.lootboxId);
        Show();
        ShowNextDrop();
    }

    public override void Show()
    {
        base.Show();
        // Paired with the deregistration in Hide.
        EscapeButtonHandler.Register(this);
    }

    public override void Hide()
    {
        base.Hide();
        EscapeButtonHandler.Deregister(this);
    }

    private void ShowNextDrop()
    {
        // A box with no drops hides the drop and rarity labels and goes straight to the Close
        // button.
        bool anyDrop = shownDrops < lootbox.allDrops.Count;
        dropDisplay.gameObject.SetActive(anyDrop);
        rarityDisplay.gameObject.SetActive(anyDrop);
        if (anyDrop)
        {
            LootboxData.Drop drop = lootbox.allDrops[shownDrops];
            // Counted before the count label is filled, so the first drop reads 1 of N.
            shownDrops++;
            dropDisplay.SetLabelText(GetDropText(drop));
            rarityDisplay.Refresh("lootbox_rarity_" + drop.rarity.ToString().ToLowerInvariant());
            countDisplay.Refresh("lootbox_drop_count", shownDrops.ToString(), lootbox.allDrops.Count.ToString());
        }

        bool allShown = shownDrops >= lootbox.allDrops.Count;
        nextButton.SetActive(!allShown);
        closeButton.SetActive(allShown);
    }

    private static string GetDropText(LootboxData.Drop drop)
    {
        switch (drop.type)
        {
            case LootboxDropType.Cash:
                return CurrencyText.Format(CurrencyType.Cash, drop.amount);
            case LootboxDropType.Premium:
                return CurrencyText.Format(CurrencyType.Premium, drop.amount);
            case LootboxDropType.Versus:
                return CurrencyText.Format(CurrencyType.Versus, drop.amount);
            case LootboxDropType.SubPart:
                SubPart part = CarManager.Instance.GetSubPart(drop.itemId);
                // The bonus is shown with its sign, e.g. +5 or -3, and zero as +0.
                return LocalizationManager.GetText("lootbox_drop_subpart", drop.amount.ToString(),
                    LocalizationManager.GetText("subpart_type_" + part.type.ToString().ToLowerInvariant()), part.bonus.ToString("+0;-0"));
            default:
                // The default case covers Blueprint; if the blueprint is not found, the car name
                // is left empty.
                BlueprintData blueprint = CarManager.Instance.GetBlueprintData(b => b.invId == drop.itemId);
                string carName = blueprint != null ? CarManager.Instance.GetCar(blueprint.carId).displayName : string.Empty;
                return LocalizationManager.GetText("lootbox_drop_blueprint", drop.amount.ToString(), carName);
        }
    }

    private void NextAction()
    {
        ShowNextDrop();
    }

    /// <summary>
    /// Closing before every drop was seen still ends the opening; the drops were given already.
    /// </summary>
    private void CloseAction()
    {
        Hide();
        // Reported after hiding, whether or not every drop was revealed.
        GameAnalytics.LootboxOpeningFinished(lootbox);
    }

    public void EscapeButtonAction()
    {
        CloseAction();
    }
}
