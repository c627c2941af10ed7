/*
 * Routes screen touches to the MultiTouchable component hit by a camera raycast and tracks which
 * object each finger holds. Each frame, Update walks every touch: Began binds the finger to the
 * hit object, Moved forwards drags to it, and Ended or Canceled sends touch-up and unbinds it.
 * Clear releases every held object at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class MTouchSCamController : MonoBehaviour {
    private MultiTouchable touchedObject;
    public Camera cam;
    private Touch touch;
    private RaycastHit hit;
    private Ray ray;
    public LayerMask layerMask;
    private int layerMaskVal;
	public int distance = 100;

    /// <summary>
    /// Keyed by fingerId; an entry lives from a Began hit until Ended, Canceled, a destroyed target
    /// in Moved, or Clear.
    /// </summary>
    private Dictionary<int, MultiTouchable> touchedObjects = new Dictionary<int, MultiTouchable>();

    private void Awake() {
        Input.multiTouchEnabled = true;
        // The mask is read once here, so later changes to layerMask do not affect raycasts.
        layerMaskVal = layerMask.value;
	}

    private void Start() {
        if (!cam) {
            cam = Camera.main;
        }
    }

    private void Update () {
        for (int touchIdx = 0; touchIdx < Input.touchCount; ++touchIdx) {

            touch = Input.GetTouch(touchIdx);

            switch (touch.phase) {
                case TouchPhase.Canceled:
                case TouchPhase.Ended:
                    if (touchedObjects.ContainsKey(touch.fingerId)) {
                        touchedObject = touchedObjects[touch.fingerId];
                        // A destroyed target tests false, so it gets no touch-up, but its entry is
                        // still removed.
                        if (touchedObject) {
                            touchedObject.OnTouchUp(touch.position);
                        }
                        touchedObjects.Remove(touch.fingerId);
                    }
                    break;

                case TouchPhase.Moved:
                    if (touchedObjects.ContainsKey(touch.fingerId)) {
                        touchedObject = touchedObjects[touch.fingerId];
                        if (touchedObject) {
                            touchedObject.OnTouchDrag(touch.position);
                        } else {
                            // A target destroyed mid-drag is dropped so later moves for this
                            // finger are ignored.
                            touchedObjects.Remove(touch.fingerId);
                        }
                        
                    }
                    break;
                
                case TouchPhase.Began:
                    ray = cam.ScreenPointToRay(touch.position);
                    hit = new RaycastHit();
                    
                    // A miss binds nothing, so this finger's later moves and end are ignored.
                    if (Physics.Raycast(ray, out hit, distance, layerMaskVal)) {
                        touchedObject = hit.transform.GetComponent<MultiTouchable>();
                        if (touchedObject) {
                            MultiTouchable oldObject;
                            // A finger still holding an object releases it first, so Add below
                            // does not throw on a duplicate key.
                            if (touchedObjects.TryGetValue(touch.fingerId, out oldObject)) {
                                if (oldObject) {
                                    oldObject.OnTouchUp(touch.position);
                                }
                                touchedObjects.Remove(touch.fingerId);
                            }

                            touchedObject.OnTouchDown(touch.position);
                            touchedObjects.Add(touch.fingerId, touchedObject);
                        }
                    }
                    break;
                
            }
        }
    }

	public void Toggle(bool enable) {
		gameObject.SetActive(enable);
		if(!enable) { Clear(); }
	}

	public void Clear() {
		// Values are copied and the map emptied before any callback runs.
		var heldObjects = new List<MultiTouchable>(touchedObjects.Values);
		touchedObjects.Clear();
		foreach(var heldObject in heldObjects) {
			heldObject.OnForceTouchUp();
		}
	}
    
    public bool IsActive() {
        return gameObject.activeSelf;
    }
}
