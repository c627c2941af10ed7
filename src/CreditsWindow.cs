/*
 * Shows the joined credits text in a rolling panel. Show fills the label, then a coroutine waits
 * frame by frame until the label has a laid-out height above 0.1, and sets the roller's end to
 * that height so the roll stops at the bottom of the text.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class CreditsWindow : Window, IEscapeBackable
{
    public TextMeshPro label;

    public VerticalRoller roller;

    public override void Show()
    {
        base.Show();
        EscapeButtonHandler.Register(this);
        label.text = GameData.instance.creditsJoined;

        this.RestartCoroutine(RefreshRollerWhenLabelGenerated);
    }

    private IEnumerator RefreshRollerWhenLabelGenerated()
    {
        while (label.bounds.size.y < 0.1f)
        {
            yield return null;
        }

        RefreshRollerEnd();
    }

    private void RefreshRollerEnd()
    {
        roller.end = label.bounds.size.y;
    }

    public override void Hide()
    {
        base.Hide();
        EscapeButtonHandler.Deregister(this);
    }

    void HideAction()
    {
        Hide();
    }

    public void EscapeButtonAction()
    {
        Hide();
    }
}
