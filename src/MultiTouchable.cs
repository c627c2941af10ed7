using UnityEngine;

/// <summary>
/// An object that MTouchSCamController reports each finger's touches to.
/// </summary>
public abstract class MultiTouchable : MonoBehaviour
{
    public abstract void OnTouchDown(Vector2 position);

    public abstract void OnTouchDrag(Vector2 position);

    public abstract void OnTouchUp(Vector2 position);

    /// <summary>
    /// The controller was turned off while this object was held.
    /// </summary>
    public abstract void OnForceTouchUp();
}
