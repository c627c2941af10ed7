/*
 * Turns a horizontal swipe into upgrade paging: touch down stores the pointer, and on release a
 * drag beyond screenPercentThreshold of the screen width pages to the next upgrade if rightward
 * and to the previous one if leftward.
 */
using UnityEngine;

public class UpgradeSwipe : Touchable {
    public UpgradePane control;

    private Vector2 initialPos;
    public float screenPercentThreshold;

    public override void OnTouchDown()
    {
        base.OnTouchDown();
        initialPos = Input.mousePosition;
    }

    public override void OnTouchUp()
    {
        base.OnTouchUp();

        Vector2 finalPos = Input.mousePosition;

        // The drag is measured as a share of screen width, e.g. 200 to 500 on a 1000 px wide
        // screen gives 0.3.
        float dragFraction = (finalPos.x - initialPos.x) / Screen.width;

        if (Mathf.Abs(dragFraction) > screenPercentThreshold)
        {
            if (dragFraction > 0)
            {
                control.NextUpgradeAction();
            }
            else
            {
                control.PrevUpgradeAction();
            }
        }
    }
}
