/*
 * Asks whether to allow notifications for the place given to ShowFor and records the player's
 * answer for that place through Notifications before closing. Escape does nothing, so no answer is
 * recorded that way.
 */
using UnityEngine;

public class NotificationsPromptWindow : Window, IEscapeBackable
{
    private Notifications.Place currentPlace;

    public void ShowFor(Notifications.Place place)
    {
        currentPlace = place;
        Show();
    }

    private void ReportDecision(bool allowed)
    {
        Notifications.Instance.MarkAskedForNotifs(currentPlace, allowed);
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

    private void AllowAction()
    {
        ReportDecision(true);
        Hide();
    }

    private void CloseAction()
    {
        ReportDecision(false);
        Hide();
    }

    public void EscapeButtonAction()
    {

    }
}
