/*
 * Lists the active starter pack and one-time offers as buttons and shows the details of one
 * selected pack. Each Show entry point first rebuilds the button list from PromotionManager, then
 * selects a pack (a given one, the first of a type, or the first overall) and shows the window.
 * SetupFor swaps between the starter-pack, one-time-offer and empty groups and moves the button
 * focus. Purchases are handled only while the window is open, and closing may first ask whether to
 * drop packs whose time has run out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PromoPackWindow : Window, IEscapeBackable
{
    [SerializeField]
    private GameObject promoPackButtonPrefab;

    [SerializeField]
    private Transform promoPackButtonParent;

    [SerializeField]
    private OneTimeOfferPackGroup oneTimeGroup;

    [SerializeField]
    private StarterPackGroup starterPackGroup;

    [SerializeField]
    private GameObject noPackGroup;

    private List<PromoPackButton> promoPackButtons = new List<PromoPackButton>();

    private PromoOfferType currentPackType;
    private string currentPackId;

    public void ShowAny()
    {
        RefreshButtonList();
        SetupForFirst();
        Show();
    }

    public void ShowAny(PromoOfferType packType)
    {
        RefreshButtonList();
        SetupForFirst(packType);
        Show();
    }

    public void ShowFor(PromoOfferType packType, string packId)
    {
        RefreshButtonList();
        SetupFor(packType, packId);
        Show();
    }

    private void SetupForFirst()
    {
        // The list is sorted by time left, so index 0 is the pack with the most seconds remaining.
        if (promoPackButtons.Count > 0)
        {
            PromoPackButton button = promoPackButtons[0];
            SetupFor(button.packType, button.packId);
        } else
        {
            SetupForNone();
        }
    }

    private void SetupForFirst(PromoOfferType packType)
    {
        PromoPackButton buttonForPackType = promoPackButtons.Find(b=>b.packType == packType);
        // Falls back to the first listed pack when no button of that type exists.
        if (buttonForPackType)
        {
            SetupFor(buttonForPackType.packType, buttonForPackType.packId);
        } else
        {
            SetupForFirst();
        }
    }

    private void SetupForNone()
    {
        // Only the id is cleared; with it null, the next SetupFor sees a change and rebuilds the
        // groups even for the same pack type.
        currentPackId = null;
        oneTimeGroup.SetActive(false);
        starterPackGroup.SetActive(false);
        noPackGroup.SetActive(true);
        RefreshButtonFocus();
    }

    private void RefreshButtonList()
    {
        // Starts by marking every existing button for removal. Each button that still matches an
        // active pack is taken off this list and reused, and whatever remains is destroyed below.
        List<PromoPackButton> buttonsToDestroy = new List<PromoPackButton>(promoPackButtons);

        PromotionManager promoManager = PromotionManager.Instance;

        // Check if the starter pack is still active (GlobalControl might have the new pack data present,
        // or might have switched to something else)
        if (promoManager.HasStarterPackActive())
        {
            string starterPackId = promoManager.currentStarterPackId;

            PromoPackButton starterPackButton = promoPackButtons.Find(b => b.packType == PromoOfferType.StarterPack && b.packId == starterPackId);
            if (!starterPackButton)
            {
                starterPackButton = SpawnPackButton();
            } else
            {
                buttonsToDestroy.Remove(starterPackButton);
            }

            starterPackButton.SetForStarterPack(starterPackId, "STARTER PACK", promoManager.SecondsUntilCurrentPackEnd);
        }

        List<PromotionManager.OneTimeOfferStatus> oneTimeOffers = promoManager.GetActivatedOneTimeOffers();
        foreach(PromotionManager.OneTimeOfferStatus offer in oneTimeOffers)
        {
            PromoPackButton offerButton = promoPackButtons.Find(b => b.packType == PromoOfferType.OneTimeOffer && b.packId == offer.id);
            if (!offerButton)
            {
                offerButton = SpawnPackButton();
            } else
            {
                buttonsToDestroy.Remove(offerButton);
            }

            OneTimeOfferData data = promoManager.GetOneTimeOfferData(offer.id);
            // Blueprint car offers get the blueprint title; every other condition gets the
            // losing-streak title.
            string localId = data.conditionType == OneTimeOfferData.Condition.BlueprintCarBuy ? "specialpack_blueprint_unlock_car_title" : "specialpack_losestreak_title";

            offerButton.SetForOneTimeOffer(offer.id, localId, offer.GetSecondsUntilEnd());
        }

        // Buttons for packs that are no longer active leave the list before sorting and layout, so
        // those steps see only live packs.
        foreach (PromoPackButton b in buttonsToDestroy)
        {
            promoPackButtons.Remove(b);
            Destroy(b.gameObject);
        }

        // Sort buttons
        promoPackButtons.Sort((b1, b2) => -b1.GetSecondsRemaining().CompareTo(b2.GetSecondsRemaining()));

        // Order them in the list
        int buttonYPos = 0;
        // Stacks buttons downward from y = 0 in sorted order, most time left first because the
        // sort negates the comparison; e.g. heights 100 and 80 place the first three buttons at 0,
        // -100 and -180.
        foreach(PromoPackButton button in promoPackButtons)
        {
            button.transform.SetLocalPositionY(buttonYPos);
            buttonYPos -= button.height;
        }
    }

    private void RefreshButtonFocus()
    {
        foreach (PromoPackButton button in promoPackButtons)
        {
            button.SetFocused(currentPackType == button.packType && currentPackId == button.packId);
        }
    }

    private PromoPackButton SpawnPackButton()
    {
        PromoPackButton packButton = CreationHelper.SpawnLocal<PromoPackButton>(promoPackButtonPrefab, promoPackButtonParent, Vector3.zero);
        // control links the new button back to this window, and adding it to the list lets later
        // refreshes find and reuse it.
        packButton.control = this;
        promoPackButtons.Add(packButton);
        return packButton;
    }

    private void SetupFor(PromoOfferType packType, string packId)
    {
        noPackGroup.SetActive(false);

        // Nothing is rebuilt when the same pack is already selected, so a repeated press leaves
        // the groups and focus as they are; the empty group is hidden in either case.
        if (currentPackType != packType || currentPackId != packId)
        {
            // RefreshPromoGroup
            if (packType == PromoOfferType.StarterPack)
            {
                starterPackGroup.SetupFor(packId);
                oneTimeGroup.SetActive(false);
                starterPackGroup.SetActive(true);
            } else
            {
                oneTimeGroup.SetupFor(packId);
                oneTimeGroup.SetActive(true);
                starterPackGroup.SetActive(false);
            }

            currentPackType = packType;
            currentPackId = packId;

            RefreshButtonFocus();
        }
    }

    public void ButtonPressed(PromoOfferType packType, string packId)
    {
        SetupFor(packType, packId);
    }

    public override void Show()
    {
        base.Show();
        EscapeButtonHandler.Register(this);

        // Subscribed on show and removed in Hide so purchases are handled only while open; a show
        // while open (a purchase refreshing the window) does not subscribe twice.
        StoreManager.ItemPurchasedEvent -= ItemPurchased;
        StoreManager.ItemPurchasedEvent += ItemPurchased;
    }

    public void TryHide()
    {
        // A pack counts as ending when its remaining seconds are zero or less. If none is ending
        // the window closes at once; otherwise a popup asks first.
        bool starterEnding = PromotionManager.Instance.HasStarterPackActive() && PromotionManager.Instance.SecondsUntilCurrentPackEnd <= 0;
        List<PromotionManager.OneTimeOfferStatus> endingOneTimeOffers = GetEndingOneTimeOffers();
        bool oneTimeOfferEnding = endingOneTimeOffers.Count > 0;
        if (!starterEnding && !oneTimeOfferEnding)
        {
            Hide();
        } else
        {
            CharacterPopup exitPopup = PopupManager.GetCleanCharPopup();
            exitPopup.Init();
            exitPopup.SetBody("starter_pack_exit_prompt");
            exitPopup.SetPic("seller");
            // Yes clears the ending packs and closes; the No button has no action attached, so the
            // window stays open.
            exitPopup.SetButtons(new PopupButtonParams(PopupButton.Variant.Orange, () =>
            {
                ClearEndingPacks();
                Hide();
            }, true, "popup_yes"), new PopupButtonParams(PopupButton.Variant.Orange, null, true, "popup_no"));
        }
    }

    private void ClearEndingPacks()
    {
        // Clear ending starter pack
        if (PromotionManager.Instance.HasStarterPackActive() && PromotionManager.Instance.SecondsUntilCurrentPackEnd <= 0)
        {
            PromotionManager.Instance.ClearStarterPack();
        }

        // Clear ending one time offers
        List<PromotionManager.OneTimeOfferStatus> endingOneTimeOffers = GetEndingOneTimeOffers();
        foreach (PromotionManager.OneTimeOfferStatus offer in endingOneTimeOffers)
        {
            // Expired one-time offers are marked finished one by one, and those with time left are
            // untouched.
            PromotionManager.Instance.MarkOfferFinished(offer.id);
        }
    }

    public override void Hide()
    {
        // Closing resets the manual-entry flag and refreshes the main pane's offer display before
        // the purchase handler and escape registration are removed.
        GameSessionInfo.manuallyEnteredIntoStarter = false;
        MenuControl.instance.mainPane.RefreshOfferStatus();
        StoreManager.ItemPurchasedEvent -= ItemPurchased;
        EscapeButtonHandler.Deregister(this);
        base.Hide();
    }

    private void ItemPurchased(string id, int dummyVal)
    {
        // Standard items are refreshed from the STP store itself, so we just need to check the
        // cases for ourselves
        IAPData iapData = GameData.instance.shopData.GetIAPData(id);
        // A starter pack purchase clears the pack. One with a car selects that car and opens the
        // garage; otherwise the window reopens on any remaining offer or closes.
        if (iapData.type == ShopItemType.StarterPack)
        {
            StarterPackData starterPackData = PromotionManager.Instance.GetStarterPackData(id);
            PromotionManager.Instance.ClearStarterPack();

            if (starterPackData.HasCar())
            {
                CarManager.Instance.CurrentPlayerCarId = starterPackData.carId;
                MenuControl.instance.ShowPane(PaneType.Garage);
                Hide();
            } else if (PromotionManager.Instance.IsAnyPackOfferActive())
            {
                ShowAny();
            } else
            {
                Hide();
            }
        }
        else if (iapData.type == ShopItemType.OneTimeOffer)
        {
            // A bought one-time offer is marked finished, then the window reopens on another
            // active pack or closes.
            PromotionManager.Instance.MarkOfferFinished(id);
            if (PromotionManager.Instance.IsAnyPackOfferActive())
            {
                ShowAny();
            }
            else
            {
                Hide();
            }
        }
        else
        {
        }
    }

    private List<PromotionManager.OneTimeOfferStatus> GetEndingOneTimeOffers()
    {
        return PromotionManager.Instance.GetActivatedOneTimeOffers().FindAll(o => o.GetSecondsUntilEnd() <= 0);
    }

    void OnApplicationPause(bool paused)
    {
        // Rebuilds the list on pause and on resume so timers and order follow the current offers,
        // unless the pause event is suppressed.
        if (Global.PauseEventSuppressed())
        {
            return;
        }
        RefreshButtonList();
    }

    public void EscapeButtonAction()
    {
        TryHide();
    }

    /// <summary>
    /// The close button goes through the same ending-pack check as escape.
    /// </summary>
    void HideAction()
    {
        TryHide();
    }

    string GetTag()
    {
        return "[PromoPackWindow] ";
    }

}
