/*
 * Moves a handle along its local x axis between minPos and maxPos and keeps Pos and Progress, a 0
 * to 1 fraction of that range, in step. Touch drags and releases map the pointer into local space.
 * ChangedEvent fires on every Refresh.
 */
using UnityEngine;

public class MenuSlider : Touchable
{
    [SerializeField] float minPos;
    [SerializeField] float maxPos;

    float pos;
    public float Pos { get { return pos; } set { SetPos(value);  } }

    float progress;
    public float Progress { get { return progress; } set { SetProgress(value); } }

    Camera cam;

    [SerializeField] Transform sliderHandle;

    public event System.Action ChangedEvent = delegate { };

    bool initialized = false;

    void Start()
    {
        Init();
    }

    void Init()
    {
        // Setting up lazily lets Pos or Progress be set before Start runs.
        if (!initialized)
        {
            InitInternal();
            Refresh();
            initialized = true;
        }
    }

    protected virtual void InitInternal()
    {
        cam = Camera.main;
        pos = minPos;
        progress = 0;
    }

    public override void OnTouchDown()
    {
        base.OnTouchDown();
    }

    public override void OnTouchDrag()
    {
        base.OnTouchDrag();
        SetPosFromInput(Input.mousePosition);
    }

    public override void OnTouchUp()
    {
        base.OnTouchUp();
        SetPosFromInput(Input.mousePosition);
    }

    void SetPos(float pos)
    {
        Init();

        if (this.pos != pos)
        {
            this.pos = pos;
            // Example: with minPos -2 and maxPos 2, a pos of 1 gives progress 0.75. The position
            // itself is not clamped here.
            progress = Mathf.InverseLerp(minPos, maxPos, pos);
            Refresh();
        }
    }

    void SetProgress(float progress)
    {
        Init();

        if (this.progress != progress)
        {
            this.progress = progress;
            // Lerp clamps its fraction, so a progress of 1.5 puts the handle at maxPos, while
            // Progress still reports 1.5.
            pos = Mathf.Lerp(minPos, maxPos, progress);
            Refresh();
        }
    }

    void SetPosFromInput(Vector2 screenPos)
    {
        Vector3 worldTouchPos = cam.ScreenToWorldPoint(screenPos);
        Vector3 localTouchPos = transform.InverseTransformPoint(worldTouchPos);

        // Input is clamped to the range, so a drag past either end holds the handle at that end.
        pos = Mathf.Clamp(localTouchPos.x, minPos, maxPos);
        progress = Mathf.InverseLerp(minPos, maxPos, pos);
        Refresh();
    }

    protected virtual void Refresh()
    {
        sliderHandle.SetLocalPositionX(pos);
        // Fires even when the input leaves the position unchanged.
        ChangedEvent();
    }
}
