/*
 * Builds one card per item that maps to a sub-part and keeps at most one card focused. Every press
 * raises FocusChangedEvent, and Close raises ClosedEvent. OpenFor rebuilds everything and clears
 * focus without raising FocusChangedEvent, so callers refresh their own view after opening.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A scrolling row of owned sub-parts to choose from. Pressing a part focuses it, pressing it
/// again unfocuses it; listeners hear of focus changes and of the picker closing.
/// </summary>
public class SubPartPicker : MonoBehaviour
{
    public HorizontalScrollList list;
    public GameObject noPartsGroup;

    public event Action FocusChangedEvent;
    public event Action ClosedEvent;

    private readonly List<SubPartCard> cards = new List<SubPartCard>();
    private SubPartCard focusedCard;

    public bool IsActive()
    {
        return gameObject.activeSelf;
    }

    public void OpenFor(Game.Item[] items)
    {
        gameObject.SetActive(true);
        list.Clear();
        cards.Clear();
        focusedCard = null;

        foreach (Game.Item item in items)
        {
            SubPart part = CarManager.Instance.GetSubPart(item.id);
            if (part != null)
            {
                SubPartCard card = SubPartCard.Create(this, part, item.quantity);
                list.AddElement(card.transform);
                cards.Add(card);
            }
        }

        // Scrolls to the end of the rebuilt list. The empty-state group shows only when no item
        // produced a card.
        list.RefreshEnd();
        list.MoveToEnd();
        noPartsGroup.SetActive(cards.Count == 0);
    }

    public void Close()
    {
        gameObject.SetActive(false);
        if (ClosedEvent != null)
        {
            ClosedEvent();
        }
    }

    public SubPart GetFirstFocusedSubPart()
    {
        return focusedCard != null ? focusedCard.Part : null;
    }

    public void CardPressed(SubPartCard card)
    {
        if (focusedCard != null)
        {
            focusedCard.SetFocused(false);
        }
        // Pressing the focused card again turns focus off. With A focused, pressing B unfocuses A
        // and focuses B.
        focusedCard = focusedCard == card ? null : card;
        if (focusedCard != null)
        {
            focusedCard.SetFocused(true);
        }

        if (FocusChangedEvent != null)
        {
            FocusChangedEvent();
        }
    }
}
