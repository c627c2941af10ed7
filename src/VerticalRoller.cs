/*
 * Gives the Roller base its vertical axis: the content position, the touch coordinate and the
 * screen size are all read along y, and ApplyMove writes currentCoord back into the content's
 * local y.
 */
using UnityEngine;

public class VerticalRoller : Roller
{
    public override void ApplyMove()
    {
        content.SetLocalPositionY(currentCoord);
    }

    protected override float GetContentCoord()
    {
        return content.localPosition.y;
    }

    protected override float GetTouchCoord(Vector2 touchPoint)
    {
        return touchPoint.y;
    }

    protected override float GetScreenSize()
    {
        return Screen.height;
    }

    protected override float GetCamScale()
    {
        return CamSize;
    }
}
