using UnityEngine;

/// <summary>
/// An object that STouchSCamController reports touches to; subclasses read Input.mousePosition.
/// </summary>
public class Touchable : MonoBehaviour
{
    public virtual void OnTouchDown()
    {
    }

    public virtual void OnTouchDrag()
    {
    }

    public virtual void OnTouchUp()
    {
    }
}
