/*
 * Lets a new player pick a display name, prefilled from a game-services or Facebook login when one
 * is available. The field starts with a localized placeholder, and Start replaces it with the
 * game-services name if the player is already signed in. Sign-in events that arrive later do the
 * same unless a Facebook name has been applied, and a Facebook login overwrites the field once its
 * user info has loaded. Confirming stores the typed name, or "Player" when the field is empty or
 * still the placeholder.
 */
using System.Collections;
using MIVEFEN.Localization;
using UnityEngine;

public class InitialNameWindow : Window, IEscapeBackable
{
    public OnScreenKeyboardField nameField;
    private string initialName;
    private bool cleared;

    public GameObject gPlusButton;

    [SerializeField] 
    private TMProLocalizedLabel gpgsButtonLabel;

    [SerializeField]
    private SpriteRenderer gpgsUnderlay;

    [SerializeField]
    private Material basicUnderlayMaterial;

    [SerializeField]
    private Material grayUnderlayMaterial;

    public GameObject fbButton;

    private string gameServiceName;

    private bool fbNameIsSet;

    [SerializeField]
    private TMProLocalizedLabel fbLoginBonusLabel;

    /// <summary>
    /// Login events are handled only while the window is enabled; OnDisable removes the same
    /// handlers.
    /// </summary>
    private void OnEnable()
    {
        SocialMedia.FBLoggedInEvent += FBLoginSuccess;
        GameServices.PlayerAuthdEvent += PlayerAuthenticated;
        GameServices.PlayerAuthFailedEvent += PlayerAuthFailed;
    }

    private void OnDisable()
    {
        SocialMedia.FBLoggedInEvent -= FBLoginSuccess;
        GameServices.PlayerAuthdEvent -= PlayerAuthenticated;
        GameServices.PlayerAuthFailedEvent -= PlayerAuthFailed;
    }

    void Start()
    {
        initialName = LocalizationManager.GetText("player_tap_here_new");
        nameField.SetText(initialName);
        nameField.AddDoneCallback(NameConfirmed);

        if (GameServices.IsPlayerAuthenticated())
        {
            gameServiceName = GameServices.GetPlayerName();
            if (!string.IsNullOrEmpty(gameServiceName))
            {
                nameField.SetText(gameServiceName);
            }
        }

        if (!PlayerData.ReceivedRewardForFacebook)
        {
            fbLoginBonusLabel.SetLabelText("+ [gold] " + GameData.instance.facebookLoginReward);
        } else
        {
            fbLoginBonusLabel.SetLabelText(string.Empty);
        }

        RefreshGPGSButton(!GameServices.IsPlayerAuthenticated());
    }

    void OnDestroy()
    {
        nameField.RemoveDoneCallback(NameConfirmed);
    }

    void NameConfirmed()
    {
    }

    void PlayerAuthenticated()
    {
        string playerName = GameServices.GetPlayerName();
        // A Facebook name takes precedence, so the game-services name is not written once
        // fbNameIsSet is true.
        if (!string.IsNullOrEmpty(playerName) && !fbNameIsSet)
        {
            nameField.SetText(playerName);
        }
        RefreshGPGSButton(false);
    }

    void PlayerAuthFailed()
    {
        RefreshGPGSButton(true);
    }

    /// <summary>
    /// active means not signed in, so the button gets the normal material and login text; otherwise
    /// it is grayed and labelled as logged in.
    /// </summary>
    void RefreshGPGSButton(bool active)
    {
        if (active)
        {
            gpgsUnderlay.material = basicUnderlayMaterial;
            gpgsButtonLabel.Refresh("name_choose_login_with");
        }
        else
        {
            gpgsUnderlay.material = grayUnderlayMaterial;
            gpgsButtonLabel.Refresh("logged_in_new");
        }
    }

    public override void Show()
    {
        base.Show();
        EscapeButtonHandler.Register(this);
        Analytics.ReportFirebaseEvent("show_privacy_policy");
    }

    public override void Hide()
    {
        base.Hide();
        EscapeButtonHandler.Deregister(this);
    }

    /// <summary>
    /// Escape leaves this window open; it closes through SkipAction or ConfirmAction, and both
    /// complete the name tutorial event.
    /// </summary>
    public void EscapeButtonAction()
    {

    }

    void SkipAction()
    {
        TutorialManager.Instance.TutorialEventCompleted(TutorialEvent.NameChosen);
        PlayerData.SetName("Player");
        Hide();
    }

    void NameAction()
    {
        // The first tap clears the placeholder or prefilled name; later taps keep what the player
        // typed.
        if(!cleared)
        {
            nameField.text = string.Empty;
            cleared = true;
        }

        nameField.ToggleKeyboard(true);
        Analytics.ReportFirebaseEvent("choose_name");
    }

    void ConfirmAction()
    {
        Analytics.ReportFirebaseEvent("ok_privacy_policy");
        TutorialManager.Instance.TutorialEventCompleted(TutorialEvent.NameChosen);
        // An empty field or the untouched placeholder falls back to "Player", while a prefilled
        // login name is kept.
        if (!string.IsNullOrEmpty(nameField.text) && !nameField.text.Equals(initialName))
        {
            PlayerData.SetName(nameField.text);
            Analytics.ReportFirebaseEvent("accept_name");
        }
        else
        {
            PlayerData.SetName("Player");
        }
        Hide();
    }

    void LoginGPlusAction()
    {
        Analytics.ReportFirebaseEvent("google_privacy_policy");
        // The button is grayed at once, and PlayerAuthFailed turns it back on if sign-in fails.
        RefreshGPGSButton(false);
        GameServices.AuthenticatePlayer(false);
    }

    void LoginFBAction()
    {
        Analytics.ReportFirebaseEvent("facebook_privacy_policy");
        SocialMedia.LoginToFb(null);
    }

    void FBLoginSuccess()
    {
        fbNameIsSet = true;
        StartCoroutine(WaitForFBName());
    }

    IEnumerator WaitForFBName()
    {
        // Waits until the Facebook user info refresh ends, so fbName holds the loaded value.
        while (SocialMedia.instance.isRefreshingFBUserInfo)
        {
            yield return null;
        }
        SetFBName(SocialMedia.instance.fbName);
    }

    void SetFBName(string fbName)
    {
        nameField.SetText(fbName);
    }

    private void PrivacyPolicy()
    {
        Application.OpenURL("http://marketing.gamestudio.example/privacy_policy.txt");
    }
}
