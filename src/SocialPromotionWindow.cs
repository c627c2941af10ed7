using MIVEFEN.Localization;
using UnityEngine;

/// <summary>
/// Invites the player to the game's social pages: connecting Facebook, which pays a one-time
/// reward, and following on Twitter.
/// </summary>
public class SocialPromotionWindow : Window, IEscapeBackable
{
    public TMProLocalizedLabel facebookRewardDisplay;
    public GameObject facebookButton;
    public GameObject twitterButton;

    /// <summary>
    /// The main pane may open the window by activating it, so it sets itself up on enable.
    /// </summary>
    private void OnEnable()
    {
        EscapeButtonHandler.Register(this);
        facebookButton.SetActive(!SocialMedia.instance.IsFbSessionValid());
        facebookRewardDisplay.gameObject.SetActive(!PlayerData.ReceivedRewardForFacebook);
        facebookRewardDisplay.Refresh("social_promo_fb_reward", CurrencyText.Format(CurrencyType.Premium, GameData.instance.facebookLoginReward));
        twitterButton.SetActive(!SocialMedia.instance.IsTwitterFollowed);
    }

    private void OnDisable()
    {
        EscapeButtonHandler.Deregister(this);
    }

    private void FacebookAction()
    {
        if (Connectivity.IsInternetConnected())
        {
            SocialMedia.LoginToFb();
            Hide();
        }
        else
        {
            PopupManager.CreateNoNetPopup();
        }
    }

    private void TwitterAction()
    {
        SocialMedia.instance.FollowOnTwitter();
        Hide();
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
