/*
 * Shows both parts as localized rarity plus signed bonus, and runs the stored action only on
 * confirm.
 */
using System;
using MIVEFEN.Localization;

/// <summary>
/// Asks before a sub-part is fitted over another one, which is lost by the swap.
/// </summary>
public class SubPartReplacePrompt : Window
{
    public TMLocalizedLabel oldPartDisplay;
    public TMLocalizedLabel newPartDisplay;

    private Action onConfirm;

    public void ShowFor(SubPart oldPart, SubPart newPart, Action onConfirm)
    {
        this.onConfirm = onConfirm;
        oldPartDisplay.Refresh("subpart_replace_old", GetPartText(oldPart));
        newPartDisplay.Refresh("subpart_replace_new", GetPartText(newPart));
        Show();
    }

    public void Close()
    {
        onConfirm = null;
        Hide();
    }

    private static string GetPartText(SubPart part)
    {
        // The format +0;-0 signs the bonus: 5 shows as +5, -3 as -3, and 0 as +0.
        return LocalizationManager.GetText("subpart_rarity_" + part.rarity.ToString().ToLowerInvariant()) + " " + part.bonus.ToString("+0;-0");
    }

    private void ConfirmAction()
    {
        // The action is read before Close clears the field.
        Action confirm = onConfirm;
        Close();
        confirm();
    }

    private void CancelAction()
    {
        Close();
    }
}
