using UnityEngine;

/// <summary>
/// Asks a player who keeps winning to rate the game in the store, once enough races are won in a
/// session. Rating or declining ends the asking; "later" asks again in a later session.
/// </summary>
public class RaterWindow : Window, IEscapeBackable
{
    private const string DonePrefsKey = "RaterDone";
    private const int WinsBeforeAsking = 5;

    public string storeUrl;

    private static bool askedThisSession;

    public void TryShow()
    {
        if (!askedThisSession && GameSessionInfo.winCount >= WinsBeforeAsking && PlayerPrefs.GetInt(DonePrefsKey, 0) == 0)
        {
            askedThisSession = true;
            Show();
        }
    }

    public override void Show()
    {
        base.Show();
        EscapeButtonHandler.Register(this);
    }

    public override void Hide()
    {
        base.Hide();
        EscapeButtonHandler.Deregister(this);
    }

    private void RateAction()
    {
        MarkDone();
        Application.OpenURL(storeUrl);
        Hide();
    }

    private void NeverAction()
    {
        MarkDone();
        Hide();
    }

    private void LaterAction()
    {
        Hide();
    }

    private void MarkDone()
    {
        PlayerPrefs.SetInt(DonePrefsKey, 1);
        PlayerPrefs.Save();
    }

    public void EscapeButtonAction()
    {
        Hide();
    }
}
