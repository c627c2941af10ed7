using UnityEngine;

/// <summary>
/// A touch surface that only scrolls its roller, for the parts of a list item that are no button.
/// </summary>
public class RollerControl : Touchable
{
    public Roller roller;

    public override void OnTouchDown()
    {
        base.OnTouchDown();
        roller.Pressed(Input.mousePosition);
    }

    public override void OnTouchDrag()
    {
        base.OnTouchDrag();
        roller.Dragged(Input.mousePosition);
    }

    public override void OnTouchUp()
    {
        base.OnTouchUp();
        roller.Released();
    }
}
