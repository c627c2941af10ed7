using UnityEngine;

/// <summary>
/// A touch button: on release it sends methodName to target, which reaches the private handlers
/// (PlayAction, BackAction, ...) of the panes. Presses are ignored while menu input is disabled or
/// while the tutorial does not allow actionName. With a roller, drags scroll it, and a drag longer
/// than dragThreshold pixels cancels the press.
/// </summary>
public class MenuButton : Touchable
{
    public GameObject target;
    public string methodName;
    public string actionName;
    public Roller roller;
    public float dragThreshold = 20f;

    private Vector2 pressPosition;
    private bool pressCancelled;

    public override void OnTouchDown()
    {
        base.OnTouchDown();
        pressPosition = Input.mousePosition;
        pressCancelled = false;
        if (roller)
        {
            roller.Pressed(Input.mousePosition);
        }
    }

    public override void OnTouchDrag()
    {
        base.OnTouchDrag();
        if (roller)
        {
            roller.Dragged(Input.mousePosition);
            if (Vector2.Distance(pressPosition, Input.mousePosition) > dragThreshold)
            {
                pressCancelled = true;
            }
        }
    }

    public override void OnTouchUp()
    {
        base.OnTouchUp();
        if (roller)
        {
            roller.Released();
        }
        if (!pressCancelled)
        {
            Press();
        }
    }

    public void Press()
    {
        if (CanPress())
        {
            target.SendMessage(methodName);
        }
    }

    protected virtual bool CanPress()
    {
        return MenuControl.InputEnabled && !TutorialManager.Instance.IsActionRestricted(actionName);
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }
}
