using UnityEngine;

public class HorizontalRoller : Roller
{
    public override void ApplyMove()
    {
        content.SetLocalPositionX(currentCoord);
    }

    protected override float GetContentCoord()
    {
        return content.localPosition.x;
    }

    protected override float GetTouchCoord(Vector2 touchPoint)
    {
        return touchPoint.x;
    }

    protected override float GetScreenSize()
    {
        return Screen.width;
    }

    /// <summary>
    /// Half the visible width, which grows with the screen's aspect.
    /// </summary>
    protected override float GetCamScale()
    {
        return CamSize * Device.UIRange;
    }
}
