/*
 * Counts a whole-second timer down once per second and shows it formatted in a text mesh. Set
 * starts it, and Stop and Resume pause and continue it. Past zero the timer goes negative, clamps
 * at 0 or hides itself, depending on its two flags.
 */
using UnityEngine;

public class TimerDisplay : MonoBehaviour
{
    public bool allowNegative = false;
    public bool hideWhenNegative = false;

    public TextMesh display;
    int secondsRemaining;

    public int SecondsRemaining
    {
        get
        {
            return secondsRemaining;
        }
    }

    public void Set (int seconds) {
        secondsRemaining = seconds + 1;
        SetActive (true);
        // TickDown runs immediately from one second more, so the first shown value is the seconds
        // passed in, and a negative one hides or clamps at once.
        this.ReinvokeRepeating (TickDown, 1f, 1f);
        TickDown ();
    }

    public void Stop ()
    {
        this.CancelInvoke (TickDown);
    }

    public void Resume()
    {
        // Resumes only while time is left or negatives are allowed, and the first tick comes after
        // one second.
        if (secondsRemaining > 0 || allowNegative)
        {
            this.ReinvokeRepeating(TickDown, 1f, 1f);
        }
    }

    private void RefreshDisplay () {
        display.text = FormatHelper.FormatSeconds (secondsRemaining);
    }

    private void TickDown () {
        secondsRemaining--;
        // E.g. after Set(2) the display shows 2, 1 and 0. The next tick either hides and stops the
        // timer or holds it at 0, unless negatives are allowed, in which case it shows -1.
        if (secondsRemaining < 0 && !allowNegative) {
            if (hideWhenNegative)
            {
                SetActive(false);
                this.CancelInvoke(TickDown);
            } else
            {
                secondsRemaining = 0;
            }
        }
        RefreshDisplay ();
    }

    public void SetActive (bool active) {
        gameObject.SetActive (active);
    }
}
