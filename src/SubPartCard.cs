/*
 * Spawns one card for an owned sub-part under the picker and fills in its labels. Presses go back
 * to the picker through CardPressed, and the focus mark changes only through SetFocused.
 */
using MIVEFEN.Localization;
using UnityEngine;

/// <summary>
/// An owned sub-part in a SubPartPicker: its type, rarity, bonus and how many are owned.
/// </summary>
public class SubPartCard : MonoBehaviour
{
    private const string PrefabPath = "Prefabs/SubPartCard";

    public TMLocalizedLabel typeDisplay;
    public TMLocalizedLabel rarityDisplay;
    public TextMesh bonusDisplay;
    public TextMesh quantityDisplay;
    public GameObject focusedMark;
    public MenuButton button;

    private SubPartPicker picker;

    public SubPart Part { get; private set; }

    public static SubPartCard Create(SubPartPicker picker, SubPart part, int quantity)
    {
        SubPartCard card = CreationHelper.SpawnLocal<SubPartCard>(PrefabPath, picker.transform, Vector3.zero);
        card.picker = picker;
        card.Part = part;
        // Ties the card's button to the picker's list roller.
        card.button.roller = picker.list;
        // Keys are built from the enum name in lower case; for example, a type named X gives
        // subpart_type_x.
        card.typeDisplay.Refresh("subpart_type_" + part.type.ToString().ToLowerInvariant());
        card.rarityDisplay.Refresh("subpart_rarity_" + part.rarity.ToString().ToLowerInvariant());
        // Two-section format: 3 shows as +3, -2 as -2 and 0 as +0.
        card.bonusDisplay.text = part.bonus.ToString("+0;-0");
        card.quantityDisplay.text = "x" + quantity;
        // Every card starts unfocused; the picker decides which card to focus.
        card.SetFocused(false);
        return card;
    }

    public void SetFocused(bool focused)
    {
        focusedMark.SetActive(focused);
    }

    private void PressedAction()
    {
        picker.CardPressed(this);
    }
}
