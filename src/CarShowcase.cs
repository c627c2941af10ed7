/*
 * Shows one car model in a menu scene and orbits a camera pivot around it with inertia driven by
 * drags. SetForDealer and SetForCustomize move the spawn point and switch which of the two pivots
 * is active. ShowCar spawns or reuses a model, sets it up and parents it to the spawn point.
 * Pressed, Dragged and Released add to rotationSpeed, which Update applies to the current pivot
 * each frame, then decays, and, once released, eases toward a slow spin. SetActive keeps the
 * object active while at least one named holder asks for it.
 */
using UnityEngine;

public class CarShowcase : MonoBehaviour
{
	public bool isFocused;

	public Transform cameraPivot;

	public Transform cameraPivot2;

	/// <summary>
	/// Update and GetCurrentCamera read this without a check, so it must be set before the object
	/// runs.
	/// </summary>
	public Transform currentCameraPivot;

	public float minCameraDistance;

	public float maxCameraDistance;

	public bool yRotClamped;

	private Vector2 lastTouchPosition;

	/// <summary>
	/// x turns the pivot's local y angle and y turns its local z angle, in degrees per second.
	/// </summary>
	public Vector2 rotationSpeed;

	private bool isHeld;

	public Transform spawnPoint;

	private CarModel model;

	/// <summary>
	/// Lets the descriptor overload of ShowCar keep the existing model when the same car is shown
	/// again.
	/// </summary>
	private string currentCarId;

	public Transform particleAnchor;

	public Transform debugQuad;

	[SerializeField]
	private GameObject blueprintCarParticles;

	[Header("DealerSpawn")]
	public Vector3 dealerSpawnPosition;

	public Vector3 dealerSpawnEulers;

	[Header("CustomizeSpawn")]
	public Vector3 customizeSpawnPosition;

	public Vector3 customizeSpawnEulers;

	public float minCameraXRot = -15f;

	public float maxCameraXRot = 15f;

	public float minCameraYRot = -15f;

	public float maxCameraYRot = 15f;

	public float rotationSpeedFactor = 1f;

	public float rotationDrag = 0.99f;

	public float defaultCarLength = 1f;

	/// <summary>
	/// Names of callers that want the showcase visible; a name appears at most once.
	/// </summary>
	private System.Collections.Generic.List<string> activeHolders = new System.Collections.Generic.List<string>();

	public void SetForDealer()
	{
		spawnPoint.localPosition = dealerSpawnPosition;
		spawnPoint.localEulerAngles = dealerSpawnEulers;
		if (currentCameraPivot)
		{
			currentCameraPivot.gameObject.SetActive(value: false);
		}
		currentCameraPivot = cameraPivot2;
		currentCameraPivot.gameObject.SetActive(value: true);
	}

	public void SetForCustomize()
	{
		spawnPoint.localPosition = customizeSpawnPosition;
		spawnPoint.localEulerAngles = customizeSpawnEulers;
		if (currentCameraPivot)
		{
			currentCameraPivot.gameObject.SetActive(value: false);
		}
		currentCameraPivot = cameraPivot;
		currentCameraPivot.gameObject.SetActive(value: true);
	}

	public void ShowCar(CarDescriptor descriptor)
	{
		if (!descriptor.IsValid())
		{
			return;
		}
		CarData car = CarManager.Instance.GetCar(descriptor.id);
		if (car == null || string.IsNullOrEmpty(car.modelId))
		{
			return;
		}
		// For the same car, the model is kept and only set up again with the new descriptor.
		if (currentCarId != car.id)
		{
			ClearModel();
			model = CarModel.Spawn(car.modelId);
			currentCarId = car.id;
		}
		model.Setup(descriptor);
		model.transform.parent = spawnPoint;
		model.transform.ResetLocal();
		model.SetForMenu();
		model.SetPlate(car.tier);
		// Places the particles from half the car length plus fixed offsets; a length of 4.64 gives
		// 2.32 − 2.32 + 0.3 = 0.3.
		particleAnchor.SetLocalPositionZ(model.GetLength() / 2f - 2.32f + 0.3f);
		SetBlueprintParticlesActive(car.HasBlueprintPrice());
	}

	public void ShowCar(string carId, int colorId = 0, string decalId = "1")
	{
		// Unlike the descriptor overload, this one always destroys and respawns the model.
		ClearModel();
		CarData car = CarManager.Instance.GetCar(carId);
		if (car == null || string.IsNullOrEmpty(car.modelId))
		{
			return;
		}
		model = CarModel.Spawn(car.modelId);
		if (model)
		{
			model.Setup(CarManager.Instance.GetColor(colorId), decalId);
			model.SetDecalColor(Color.white);
			model.transform.parent = spawnPoint;
			model.transform.ResetLocal();
			model.SetForMenu();
			model.SetPlate(car.tier);
			particleAnchor.SetLocalPositionZ(model.GetLength() / 2f - 2.32f + 0.3f);
			currentCarId = carId;
		}
		else
		{
			currentCarId = null;
		}
		// The particles are toggled even when spawning failed and currentCarId was cleared.
		SetBlueprintParticlesActive(car.HasBlueprintPrice());
	}

	public void ShowCurrentPlayerCar()
	{
		PlayerCar currentPlayerCar = CarManager.Instance.CurrentPlayerCar;
		if (currentPlayerCar != null)
		{
			ShowCar(currentPlayerCar.carId, currentPlayerCar.currentColorId, currentPlayerCar.GetCurrentDecalId());
			// Applied after ShowCar, because that call sets the decal colour to white.
			SetCurrentCarDecalColorId(currentPlayerCar.currentDecalColorId);
		}
	}

	public void SetCurrentCarColorIndex(int colorIndex)
	{
		if (model)
		{
			// The index is resolved within the current car's colours, while SetCurrentCarColorId
			// uses a global colour id.
			model.SetColor(CarManager.Instance.GetColor(currentCarId, colorIndex));
		}
	}

	public void SetCurrentCarColorId(int colorId)
	{
		if (model)
		{
			model.SetColor(CarManager.Instance.GetColor(colorId));
		}
	}

	public void SetCurrentCarColor(CarColorPreset color)
	{
		if (model)
		{
			model.SetColor(color);
		}
	}

	public void SetCurrentCarDecalColorId(int colorId)
	{
		if (model)
		{
			model.SetDecalColor(CarManager.Instance.GetDecalColor(colorId));
		}
	}

	public void SetCurrentCarDecalColor(Color color)
	{
		if (model)
		{
			model.SetDecalColor(color);
		}
	}

	public void SetCurrentCarDecal(string id)
	{
		if (model)
		{
			model.SetDecal(id);
		}
	}

	public void SetCurrentCarDecalToDefault()
	{
		if (model)
		{
			// The car's first decal counts as its default; when there are none, the decal is left
			// unchanged.
			CarDecalData[] decals = CarManager.Instance.GetCar(currentCarId).decals;
			if (decals.Length > 0)
			{
				model.SetDecal(decals[0].decalId);
			}
		}
	}

	public void SetCurrentCarPartGroupId(string carId, string id)
	{
		if (model)
		{
			model.SetExtraPartGroup(id);
		}
	}

	public void ClearModel()
	{
		if (model)
		{
			UnityEngine.Object.Destroy(model.gameObject);
			model = null;
			currentCarId = null;
			// Frees assets that nothing references any more now that the model is gone.
			Resources.UnloadUnusedAssets();
		}
	}

	public void Pressed()
	{
		isHeld = true;
	}

	public void Dragged(Vector2 delta)
	{
		// Drags only add to the speed; Update turns that speed into rotation.
		rotationSpeed += delta * rotationSpeedFactor * Time.deltaTime;
	}

	public void Released()
	{
		isHeld = false;
	}

	private void Update()
	{
		Vector3 localEulerAngles = currentCameraPivot.localEulerAngles;
		localEulerAngles.y += rotationSpeed.x * Time.deltaTime;
		if (yRotClamped)
		{
			localEulerAngles.y = ClampAngle(localEulerAngles.y, minCameraYRot, maxCameraYRot);
		}
		localEulerAngles.z += rotationSpeed.y * Time.deltaTime;
		// The z angle is always clamped, while the y angle is clamped only when yRotClamped is
		// set.
		localEulerAngles.z = ClampAngle(localEulerAngles.z, minCameraXRot, maxCameraXRot);
		currentCameraPivot.localEulerAngles = localEulerAngles;
		// While held, the speed drops to 80% each frame, so 100 becomes 80, and rotation follows
		// the finger instead of coasting.
		float drag = (isHeld ? 0.8f : rotationDrag);
		rotationSpeed *= drag;
		// Once released and slower than 5, x eases 6% of the way toward 5 each frame, so a speed
		// of 0 becomes 0.3, which keeps a slow idle spin.
		if (!isHeld && Mathf.Abs(rotationSpeed.x) < 5f)
		{
			rotationSpeed.x = Mathf.Lerp(rotationSpeed.x, 5f, 0.06f);
		}
	}

	private void SetBlueprintParticlesActive(bool active)
	{
		if (blueprintCarParticles)
		{
			blueprintCarParticles.SetActive(active);
		}
	}

	public void Focus()
	{
		isFocused = true;
	}

	public void Unfocus()
	{
		isFocused = false;
	}

	public Camera GetCurrentCamera()
	{
		// Returns the first camera found under the active pivot.
		return currentCameraPivot.GetComponentInChildren<Camera>();
	}

	public void ForceSetActive(bool active)
	{
		base.gameObject.SetActive(active);
	}

	public void SetActive(string holderName, bool active)
	{
		if (active)
		{
			if (!activeHolders.Contains(holderName))
			{
				activeHolders.Add(holderName);
			}
		}
		else
		{
			activeHolders.Remove(holderName);
		}
		// The object stays active while any holder remains.
		base.gameObject.SetActive(activeHolders.Count > 0);
	}

	/// <summary>
	/// Wraps all three values into [0, 360), shifts values above 180 down by 180 for each bound
	/// check, and flips the comparison once for each shift. With min -15 and max 15, an angle of 20
	/// passes the lower bound (345 shifts to 165, flipped: 20 &lt; 165) but fails 20 &lt; 15, so 15
	/// is returned. An angle of 350 passes both checks and stays 350.
	/// </summary>
	private float ClampAngle(float angle, float min, float max)
	{
		angle = Mathf.Repeat(angle, 360f);
		min = Mathf.Repeat(min, 360f);
		max = Mathf.Repeat(max, 360f);
		bool flipped = false;
		float minHalf = min;
		float angleHalf = angle;
		if (min > 180f)
		{
			flipped = !flipped;
			minHalf -= 180f;
		}
		if (angle > 180f)
		{
			flipped = !flipped;
			angleHalf -= 180f;
		}
		bool inRange = ((!flipped) ? (angleHalf > minHalf) : (angleHalf < minHalf));
		if (!inRange)
		{
			angle = min;
		}
		flipped = false;
		angleHalf = angle;
		float maxHalf = max;
		if (angle > 180f)
		{
			flipped = !flipped;
			angleHalf -= 180f;
		}
		if (max > 180f)
		{
			flipped = !flipped;
			maxHalf -= 180f;
		}
		inRange = ((!flipped) ? (angleHalf < maxHalf) : (angleHalf > maxHalf));
		if (!inRange)
		{
			angle = max;
		}
		return angle;
	}

	private string GetTag()
	{
		return "[CarShowcase/" + base.gameObject.name + "] ";
	}
}
