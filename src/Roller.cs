using UnityEngine;

/// <summary>
/// Scrolls content along one axis. currentCoord is the content's local position on that axis: it
/// follows the finger inside start..end while held, then slides on with the drag speed and eases
/// back inside the bounds.
/// </summary>
public abstract class Roller : MonoBehaviour
{
    /// <summary>
    /// Half the menu camera's height in world units.
    /// </summary>
    protected const float CamSize = 384f;

    public Transform content;
    public float start;
    public float end;
    public bool reverse;
    public float speedFactor = 1f;

    protected float currentCoord;
    protected float speed;
    protected Vector2 lastTouchPoint;
    protected float normalizeFactor;
    protected float camScale;
    protected bool isHeld;

    private bool initialized;

    /// <summary>
    /// A roller that no owner has set up sets itself up.
    /// </summary>
    private void Start()
    {
        if (!initialized)
        {
            Init();
        }
    }

    public virtual void Init()
    {
        initialized = true;
        camScale = GetCamScale();
        // Turns a drag in pixels into world units.
        normalizeFactor = 2 * camScale / GetScreenSize();
        ForceRefreshCurrentPosition();
    }

    public void ForceRefreshCurrentPosition()
    {
        currentCoord = GetContentCoord();
        speed = 0;
    }

    public void MoveToEnd()
    {
        currentCoord = end;
        speed = 0;
        ApplyMove();
    }

    public virtual void Pressed(Vector2 touchPoint)
    {
        isHeld = true;
        speed = 0;
        lastTouchPoint = touchPoint;
    }

    public virtual void Dragged(Vector2 touchPoint)
    {
        float delta = GetTouchCoord(touchPoint) - GetTouchCoord(lastTouchPoint);
        if (reverse)
        {
            delta = -delta;
        }
        speed += delta * normalizeFactor;
        currentCoord += delta * normalizeFactor;
        lastTouchPoint = touchPoint;
    }

    public virtual void Released()
    {
        isHeld = false;
    }

    private void Update()
    {
        Roll();
        ApplyMove();
    }

    /// <summary>
    /// The speed halves each frame while held, so on release it holds the last frames' movement;
    /// after release it fades by a tenth a frame.
    /// </summary>
    protected virtual void Roll()
    {
        if (isHeld)
        {
            currentCoord = Mathf.Clamp(currentCoord, start, end);
            speed *= 0.5f;
        }
        else
        {
            currentCoord += speed * speedFactor;
            speed = Mathf.Lerp(speed, 0f, 0.1f);
            float bounded = Mathf.Clamp(currentCoord, start, end);
            if (bounded != currentCoord)
            {
                speed = 0;
                currentCoord = Mathf.Lerp(currentCoord, bounded, 0.2f * speedFactor);
            }
        }
    }

    public abstract void ApplyMove();

    protected abstract float GetContentCoord();

    protected abstract float GetTouchCoord(Vector2 touchPoint);

    protected abstract float GetScreenSize();

    protected abstract float GetCamScale();
}
