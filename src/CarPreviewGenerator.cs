/*
 * Queues car preview requests and renders each one, in turn, into a new render texture through a
 * dedicated camera. Generate adds a request, and Refresh starts MainLoop only when no loop is
 * running. MainLoop takes the head of the list and runs the Generate coroutine, which spawns and
 * sets up the model under the spawn point, lights it and renders one frame. The loop then hands
 * the texture to the request's callback and destroys the model. The request list, currRequest,
 * model and isGenerating are shared with CancelGenerating, which stops all coroutines when the
 * cancelled request is the one being rendered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CarPreviewGenerator : MonoBehaviour
{
	[Serializable]
	public class PreviewRequest
	{
		public CarDescriptor descriptor;

		public RenderTexture renderTexture;

		public Action<RenderTexture> completionCallback;

		/// <summary>
		/// A value of -1 means the component-wide rtSizeX or rtSizeY is used instead; see
		/// CreateNewRenderTexture.
		/// </summary>
		public int rtSizeXOverride = -1;

		public int rtSizeYOverride = -1;
	}

	[SerializeField]
	private Camera cam;

	[SerializeField]
	private Transform spawnPoint;

	/// <summary>
	/// The car spawned for the current request; it is destroyed after the callback runs, or in
	/// CleanupStaleData on a stop.
	/// </summary>
	private GameObject model;

	public int rtSizeX;

	public int rtSizeY;

	public RenderTextureFormat rtFormat = RenderTextureFormat.ARGB32;

	[SerializeField]
	private bool withFlares;

	[SerializeField]
	private bool adjustPosition;

	private PreviewRequest currRequest;

	[SerializeField]
	[ReadOnly]
	private bool isGenerating;

	[SerializeField]
	private Light dirLight;

	[SerializeField]
	[ReadOnly]
	private List<PreviewRequest> requests = new List<PreviewRequest>();

	private void Awake()
	{
		// The light starts off and is only switched on while a preview is being set up and
		// rendered.
		SetLightEnabled(false);
	}

	public void Generate(CarDescriptor carDescriptor, Action<RenderTexture> completionCallback, int rtSizeXOverride = -1, int rtSizeYOverride = -1)
	{
		// A request without a callback is dropped, because MainLoop invokes the callback without
		// checking it.
		if (completionCallback != null)
		{
			if (!base.gameObject.activeSelf)
			{
				// Coroutines cannot start on an inactive GameObject, so the generator activates
				// itself before queuing.
				base.gameObject.SetActive(true);
			}
			PreviewRequest previewRequest = new PreviewRequest();
			previewRequest.descriptor = carDescriptor;
			previewRequest.completionCallback = completionCallback;
			previewRequest.rtSizeXOverride = rtSizeXOverride;
			previewRequest.rtSizeYOverride = rtSizeYOverride;
			requests.Add(previewRequest);
			Refresh();
		}
	}

	public void CancelGenerating(CarDescriptor carDescriptor)
	{
		// Only the first request whose descriptor compares equal is removed, so duplicates of the
		// same car need one cancel each.
		PreviewRequest previewRequest = requests.Find((PreviewRequest r) => r.descriptor == carDescriptor);
		if (previewRequest != null)
		{
			if (currRequest == previewRequest)
			{
				// Cancelling the request in progress stops the loop and clears its texture and
				// model; Refresh then starts a new loop for what remains.
				StopGenerating();
			}
			requests.Remove(previewRequest);
			Refresh();
		}
	}

	private IEnumerator MainLoop()
	{
		while (requests.Count > 0)
		{
			isGenerating = true;
			currRequest = requests[0];
			// Waits until the nested coroutine has finished, so the texture has been rendered
			// before it is handed out.
			yield return StartCoroutine(Generate(currRequest));
			// The callback receives the texture; this class never releases a finished one, so the
			// request lets go of it first and a cancel from here on leaves it alone.
			RenderTexture renderTexture = currRequest.renderTexture;
			currRequest.renderTexture = null;
			currRequest.completionCallback(renderTexture);
			if (model)
			{
				UnityEngine.Object.Destroy(model);
			}
			// The request stays listed for one more frame, so a cancel in that frame still matches
			// currRequest and restarts the loop through StopGenerating and Refresh.
			yield return null;
			requests.Remove(currRequest);
			currRequest = null;
		}
		isGenerating = false;
	}

	private IEnumerator Generate(PreviewRequest req)
	{
		CarData car = CarManager.Instance.GetCar(req.descriptor.id);
		CarModel newModel = CarModel.Spawn(car.modelId);
		model = newModel.gameObject;
		newModel.Setup(req.descriptor);
		newModel.SetForMenu();
		if (withFlares)
		{
			newModel.ForceFlaresVisible();
		}
		else
		{
			newModel.DisableAllFlares();
		}
		newModel.transform.parent = spawnPoint;
		newModel.transform.ResetLocal();
		SetLightEnabled(true);
		yield return null;
		// Each request gets its own texture, and ownership passes to the callback.
		req.renderTexture = CreateNewRenderTexture(req.rtSizeXOverride, req.rtSizeYOverride);
		cam.targetTexture = req.renderTexture;
		if (adjustPosition)
		{
			AdjustCarToCamera();
		}
		// Draws once into the target texture on demand, whatever the camera's enabled state.
		cam.Render();
		yield return null;
		// Detaching the target keeps the camera from drawing into the texture that has been handed
		// out.
		SetLightEnabled(enabled: false);
		cam.targetTexture = null;
	}

	public void Refresh()
	{
		if (!isGenerating && requests.Count > 0)
		{
			StartGenerating();
		}
	}

	private void StartGenerating()
	{
		StartCoroutine(MainLoop());
	}

	private void StopGenerating()
	{
		// Stops every coroutine on this object, including the nested Generate, so the light and the
		// camera are reset here in its place.
		StopAllCoroutines();
		SetLightEnabled(enabled: false);
		cam.targetTexture = null;
		CleanupStaleData();
		isGenerating = false;
	}

	private void CleanupStaleData()
	{
		// Only a texture still held by the request is released; after the handoff in MainLoop this
		// field is null.
		if (currRequest != null && currRequest.renderTexture)
		{
			currRequest.renderTexture.Release();
			currRequest.renderTexture.DiscardContents();
		}
		if (model)
		{
			UnityEngine.Object.Destroy(model);
		}
	}

	private RenderTexture CreateNewRenderTexture(int rtSizeXOverride = -1, int rtSizeYOverride = -1)
	{
		// Uses a 16-bit depth buffer; for example, overrides (-1, 512) give a texture rtSizeX wide
		// and 512 high.
		return new RenderTexture((rtSizeXOverride == -1) ? rtSizeX : rtSizeXOverride, (rtSizeYOverride == -1) ? rtSizeY : rtSizeYOverride, 16, rtFormat);
	}

	private void SetLightEnabled(bool enabled)
	{
		if (dirLight)
		{
			dirLight.enabled = enabled;
		}
	}

	/// <summary>
	/// Shifts the car sideways in camera space so that its weighted side margins to the view edges
	/// match. For example, raw margins of 2 and 2 weigh to 1.5 and 2.5, giving an average of 2 and
	/// an offset of 0.5, so the car moves 0.5 to the right and ends with margins of 2.5 and 1.5.
	/// </summary>
	public void AdjustCarToCamera()
	{
		CarModel carModel = null;
		if (!model)
		{
			// With no spawned model, a CarModel already under this object is used instead.
			carModel = GetComponentInChildren<CarModel>();
		}
		else
		{
			carModel = model.GetComponent<CarModel>();
		}
		if (carModel)
		{
			Transform carTf = carModel.transform;
			// Maps each extent point from car-local to camera-local space, where x is sideways and
			// z is depth along the view.
			Vector3[] points = carModel.extentPoints.GetMappedArray((Vector3 e) => cam.transform.InverseTransformPoint(carTf.TransformPoint(e)));
			Vector3 leftmost = points[0];
			Vector3 rightmost = points[0];
			for (int i = 1; i < points.Length; i++)
			{
				Vector3 point = points[i];
				if (leftmost.x > point.x)
				{
					leftmost = point;
				}
				if (rightmost.x < point.x)
				{
					rightmost = point;
				}
			}
			Vector3 leftEdge = default(Vector3);
			// The left edge is measured at the depth of the leftmost point, and the right edge at
			// the depth of the rightmost point.
			leftEdge.x = 0f - GetFrustumSizeAtDistance(leftmost.z) / 2f;
			leftEdge.y = 0f;
			leftEdge.z = leftmost.z;
			float halfWidth = GetFrustumSizeAtDistance(rightmost.z) / 2f;
			Vector3 rightEdge = default(Vector3);
			rightEdge.x = halfWidth;
			rightEdge.y = 0f;
			rightEdge.z = rightmost.z;
			float leftMargin = leftmost.x - leftEdge.x;
			leftMargin *= 0.75f;
			float rightMargin = rightEdge.x - rightmost.x;
			rightMargin *= 1.25f;
			float averageMargin = (leftMargin + rightMargin) / 2f;
			float offset = averageMargin - leftMargin;
			Vector3 translation = Vector3.right * offset;
			Transform camTf = cam.transform;
			Vector3 worldOffset = camTf.TransformVector(translation);
			carModel.transform.position += worldOffset;
		}
	}

	private float GetFrustumSizeAtDistance(float distance)
	{
		// Uses the camera's field-of-view angle; at distance 10 and 60 degrees this gives 2 × 10 ×
		// tan 30° ≈ 11.55.
		return 2f * distance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
	}

	private void OnDestroy()
	{
		// Releases any texture still held by the current request and destroys the model if
		// generation is interrupted by destruction.
		StopGenerating();
	}

	private string GetTag()
	{
		return "[CarPreviewGenerator] ";
	}
}
