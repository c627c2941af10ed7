/*
 * Draws one socket of an UpgradePane as fitted, empty or locked through the shared Set routine.
 * Presses go back to the pane with socketIndex, to separate handlers for locked and unlocked
 * sockets. Set always activates the object and resets the locked flag, so the latest Set call
 * decides how a press is routed.
 */
using MIVEFEN.Localization;
using UnityEngine;

/// <summary>
/// One sub-part socket of the shown upgrade: the fitted part, an empty socket or a locked one.
/// Pressing it opens the part picker for the socket, or says what unlocks it.
/// </summary>
public class SubPartSocketDisplay : MonoBehaviour
{
    public UpgradePane control;
    public int socketIndex;

    public SpriteRenderer icon;
    public SpriteRenderer background;
    public TMLocalizedLabel typeDisplay;
    public TMLocalizedLabel rarityDisplay;
    public GameObject lockedMark;
    public GameObject focusedMark;

    private bool locked;

    public void SetPart(SubPartType partType, SubPartRarity rarity)
    {
        Set(partType, rarity, false);
    }

    public void SetNoPart(SubPartType partType)
    {
        Set(partType, SubPartRarity.None, false);
    }

    public void SetLocked(SubPartType partType)
    {
        Set(partType, SubPartRarity.None, true);
        // Set has just painted the colour for rarity None, and this line overrides it with the
        // locked colour.
        background.color = MenuSprites.Instance.lockedSocketColor;
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    public void SetFocused(bool focused)
    {
        focusedMark.SetActive(focused);
    }

    private void Set(SubPartType partType, SubPartRarity rarity, bool locked)
    {
        this.locked = locked;
        SetActive(true);
        lockedMark.SetActive(locked);
        // A locked socket shows the Locked icon but keeps the type text of partType.
        icon.sprite = MenuSprites.Instance.GetSubPartIcon(locked ? SubPartType.Locked : partType);
        background.sprite = MenuSprites.Instance.GetSubPartBackground(rarity);
        background.color = MenuSprites.Instance.GetRarityColor(rarity);
        typeDisplay.Refresh("subpart_type_" + partType.ToString().ToLowerInvariant());
        // The rarity label is still refreshed while hidden, with the id built from None.
        rarityDisplay.gameObject.SetActive(rarity != SubPartRarity.None);
        rarityDisplay.Refresh("subpart_rarity_" + rarity.ToString().ToLowerInvariant());
    }

    private void PressedAction()
    {
        if (locked)
        {
            control.LockedSubPartSocketPressed(socketIndex);
        }
        else
        {
            control.SubPartSocketSelected(socketIndex);
        }
    }
}
