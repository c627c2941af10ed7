using MIVEFEN.Localization;
using UnityEngine;

/// <summary>
/// A tab of the promo pack window for one active pack, with the time the pack has left. Pressing
/// it shows that pack's details.
/// </summary>
public class PromoPackButton : MonoBehaviour
{
    public PromoOfferType packType;
    public string packId;
    [System.NonSerialized]
    public PromoPackWindow control;
    public int height = 120;

    public TMProLocalizedLabel titleDisplay;
    public TimerDisplay timerDisplay;
    public GameObject focusedMark;

    public void SetForStarterPack(string id, string title, int secondsRemaining)
    {
        packType = PromoOfferType.StarterPack;
        packId = id;
        titleDisplay.RefreshExplicit(title);
        timerDisplay.Set(secondsRemaining);
    }

    public void SetForOneTimeOffer(string id, string titleLocId, int secondsRemaining)
    {
        packType = PromoOfferType.OneTimeOffer;
        packId = id;
        titleDisplay.Refresh(titleLocId);
        timerDisplay.Set(secondsRemaining);
    }

    public int GetSecondsRemaining()
    {
        return timerDisplay.SecondsRemaining;
    }

    public void SetFocused(bool focused)
    {
        focusedMark.SetActive(focused);
    }

    private void PressedAction()
    {
        control.ButtonPressed(packType, packId);
    }
}
