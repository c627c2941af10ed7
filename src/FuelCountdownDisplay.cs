/*
 * Counts down to the next free fuel without asking the fuel timer again: Set takes the seconds
 * left and the refill period, then ticks once a second, stopping at zero.
 */
using UnityEngine;

/// <summary>
/// Counts down to the next free fuel; the bar fills as one refill period passes.
/// </summary>
public class FuelCountdownDisplay : MonoBehaviour
{
    public TextMesh display;
    public ProgressBar bar;

    private int secondsRemaining;
    private int refillSeconds;

    public void Set(int secondsToNext, int refillSeconds)
    {
        secondsRemaining = secondsToNext;
        this.refillSeconds = refillSeconds;
        RefreshDisplay();
        // Earlier ticks are cancelled first, so repeated Set calls never count down twice a
        // second.
        this.ReinvokeRepeating(TickDown, 1f, 1f);
    }

    private void TickDown()
    {
        if (secondsRemaining > 0)
        {
            secondsRemaining--;
        }
        RefreshDisplay();
    }

    private void RefreshDisplay()
    {
        display.text = FormatHelper.FormatSeconds(secondsRemaining);
        // The bar shows the share of the period already passed, e.g. 30 of 120 seconds left gives
        // 0.75.
        bar.Set(1f - (float)secondsRemaining / refillSeconds);
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }
}
