using UnityEngine;

/// <summary>
/// Single-pointer counterpart of MTouchSCamController: a press is raycast from the camera, and the
/// Touchable hit gets the down, drag and up of that press.
/// </summary>
public class STouchSCamController : MonoBehaviour
{
    public Camera cam;
    public LayerMask layerMask;
    public int distance = 100;

    private Touchable touchedObject;
    private Vector3 lastPosition;

    private void Start()
    {
        if (!cam)
        {
            cam = Camera.main;
        }
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            touchedObject = null;
            RaycastHit hit;
            if (Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit, distance, layerMask.value))
            {
                touchedObject = hit.transform.GetComponent<Touchable>();
                if (touchedObject)
                {
                    lastPosition = Input.mousePosition;
                    touchedObject.OnTouchDown();
                }
            }
        }
        else if (touchedObject)
        {
            if (Input.GetMouseButtonUp(0))
            {
                Touchable released = touchedObject;
                touchedObject = null;
                released.OnTouchUp();
            }
            else if (Input.mousePosition != lastPosition)
            {
                lastPosition = Input.mousePosition;
                touchedObject.OnTouchDrag();
            }
        }
    }

    /// <summary>
    /// Turning the controller off drops the held object without an up, so no button fires.
    /// </summary>
    public void Toggle(bool enable)
    {
        gameObject.SetActive(enable);
        if (!enable)
        {
            touchedObject = null;
        }
    }
}
