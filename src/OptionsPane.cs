/*
 * Shows the options pane. Refresh sets each toggle's icon alpha and localized label from Options,
 * shows the language toggle only on non-English systems, and shows the Google sign-out button only
 * on Android with an authenticated player. Each toggle action flips its setting and redraws, and
 * the language action also reloads the active scene.
 */
using MIVEFEN.Localization;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
/// <summary>
/// Handles the Race Options
/// </summary>
public class OptionsPane : Pane
{
    // Sound
    public SpriteRenderer musicIcon;
    public MIVEFEN.Localization.TMLocalizedLabel musicLabel;
    public SpriteRenderer soundIcon;
    public MIVEFEN.Localization.TMLocalizedLabel soundLabel;
    public GameObject freeFuelButton;
    public SpriteRenderer freeFuelIcon;
    public SpriteRenderer notificationIcon;
    public MIVEFEN.Localization.TMLocalizedLabel notificationLabel;

    public GameObject languageButton;
    public TextMesh languageLabel;

    [SerializeField] private GameObject googleButton;


    protected override void WillShow()
    {
        base.WillShow();
        Refresh();
        // The debug language buttons are hidden while this pane is open, and WillHide shows them
        // again.
        DebugLangButtons.show = false;
    }

    protected override void WillHide()
    {
        base.WillHide();
        DebugLangButtons.show = true;
    }

    public override void Refresh()
    {
        // Sound
        if (Options.MusicEnabled)
        {
            // Enabled settings draw at full alpha and disabled ones at 0.4, with the label key
            // switching between on and off.
            musicIcon.SetSpriteAlpha(1);
            musicLabel.Refresh("options_music_on");
        }
        else
        {
            musicIcon.SetSpriteAlpha(0.4f);
            musicLabel.Refresh("options_music_off");
        }

        if (Options.SoundEnabled)
        {
            soundIcon.SetSpriteAlpha(1);
            soundLabel.Refresh("options_sound_on");
        }
        else
        {
            soundIcon.SetSpriteAlpha(0.4f);
            soundLabel.Refresh("options_sound_off");
        }

        if (Options.NotificationsEnabled)
        {
            notificationIcon.SetSpriteAlpha(1);
            notificationLabel.Refresh("options_notifications_on");
        }
        else
        {
            notificationIcon.SetSpriteAlpha(0.4f);
            notificationLabel.Refresh("options_notifications_off");
        }

        // The English toggle is offered only when the system language is not English.
        languageButton.SetActive(LocalizationManager.SystemLangId != "en");

        // With English forced, the label names the system language, otherwise English, which is
        // the language the toggle switches to.
        languageLabel.text = LocalizationManager.ForceEnglish ? Application.systemLanguage.ToString() : "English";

        if (Application.platform == RuntimePlatform.Android)
        {
            googleButton.SetActive(GameServices.IsPlayerAuthenticated());
        }
        else
        {
            googleButton.SetActive(false);
        }
    }

    #region Actions
    private void MusicAction()
    {
        Options.MusicEnabled = !Options.MusicEnabled;
        Refresh();
    }

    private void SoundAction()
    {
        Options.SoundEnabled = !Options.SoundEnabled;
        Refresh();
    }

    private void GetFreeFuelAction()
    {
        MenuControl.instance.ShowMechanic(MechanicPane.Mode.Fuel);
    }

    private void NotificationAction()
    {
        Options.NotificationsEnabled = !Options.NotificationsEnabled;
        Refresh();
    }

    private void CreditsAction()
    {
        MenuControl.instance.creditsWindow.Show();
    }

    private void RestoreAction()
    {
        if(Device.IsConnected())
        {
            StoreManager.Instance.RestorePurchases();
        }
        else
        {
            PopupManager.CreateNoNetPopup();
        }
    }

    private void LanguageAction()
    {
        // Popups are cleared and the active scene reloaded, then race names are refreshed for the
        // current language id.
        LocalizationManager.ForceEnglish = !LocalizationManager.ForceEnglish;
        PopupManager.ClearAll();
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        RaceManager.Instance.RefreshNamesForLang(LocalizationManager.CurrentLangId);
        Refresh();
    }

    private void GooglePlayServicesAction()
    {
        // The button is hidden at once, and Refresh runs a second later to read the authentication
        // state again.
        GameServices.LogOut();
        googleButton.SetActive(false);

        this.Invoke(Refresh, 1f);
    }
    #endregion
}
