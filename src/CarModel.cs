using UnityEngine;

/// <summary>
/// A car's model in the scene, spawned from the art prefab Cars/modelId. It keeps the looks set
/// on it: body colour, decal and decal colour, extra part group and licence plate tier.
/// </summary>
public class CarModel : MonoBehaviour
{
    private const string ModelsPath = "Cars/";

    /// <summary>
    /// Corners of the car's shape in local space, for framing it in a camera.
    /// </summary>
    public Vector3[] extentPoints = new Vector3[0];
    public GameObject[] flares = new GameObject[0];

    private GameObject extraParts;

    public string ModelId { get; private set; }
    public CarColorPreset BodyColor { get; private set; }
    public string DecalId { get; private set; }
    public Color DecalColor { get; private set; }
    public string PartGroupId { get; private set; }
    public int PlateTier { get; private set; }

    /// <summary>
    /// A model prefab that is art alone gets its CarModel here.
    /// </summary>
    public static CarModel Spawn(string modelId)
    {
        GameObject model = CreationHelper.SpawnLocal(Resources.Load<GameObject>(ModelsPath + modelId), null, Vector3.zero);
        model.name = modelId;
        CarModel carModel = model.GetComponent<CarModel>();
        if (!carModel)
        {
            carModel = model.AddComponent<CarModel>();
        }
        carModel.ModelId = modelId;
        return carModel;
    }

    public void Setup(CarDescriptor descriptor)
    {
        SetColor(CarManager.Instance.GetColor(descriptor.colorId));
        SetDecal(descriptor.decalId);
        SetDecalColor(CarManager.Instance.GetDecalColor(descriptor.decalColorId));
        SetExtraPartGroup(descriptor.partGroupId);
    }

    public void Setup(CarColorPreset color, string decalId)
    {
        SetColor(color);
        SetDecal(decalId);
    }

    /// <summary>
    /// Menus show the car without its race lights.
    /// </summary>
    public void SetForMenu()
    {
        DisableAllFlares();
    }

    public void ForceFlaresVisible()
    {
        SetFlaresActive(true);
    }

    public void DisableAllFlares()
    {
        SetFlaresActive(false);
    }

    public void SetColor(CarColorPreset color)
    {
        BodyColor = color;
    }

    public void SetDecal(string decalId)
    {
        DecalId = decalId;
    }

    public void SetDecalColor(Color color)
    {
        DecalColor = color;
    }

    /// <summary>
    /// Puts on the art of the model's part group with this id in place of the last one; no id
    /// leaves the model bare.
    /// </summary>
    public void SetExtraPartGroup(string partGroupId)
    {
        if (extraParts)
        {
            Destroy(extraParts);
        }
        PartGroupId = partGroupId;
        CarPartGroupData partGroup = string.IsNullOrEmpty(partGroupId) ? null : CarManager.Instance.GetPartGroupForModel(ModelId, partGroupId);
        if (partGroup != null)
        {
            extraParts = CreationHelper.SpawnLocal(Resources.Load<GameObject>(partGroup.path), transform, Vector3.zero);
        }
    }

    public void SetPlate(int tier)
    {
        PlateTier = tier;
    }

    /// <summary>
    /// Front to back along the car's z axis, from its extent points.
    /// </summary>
    public float GetLength()
    {
        if (extentPoints.Length == 0)
        {
            return 0f;
        }
        float front = extentPoints[0].z;
        float back = extentPoints[0].z;
        foreach (Vector3 point in extentPoints)
        {
            front = Mathf.Max(front, point.z);
            back = Mathf.Min(back, point.z);
        }
        return front - back;
    }

    private void SetFlaresActive(bool active)
    {
        foreach (GameObject flare in flares)
        {
            flare.SetActive(active);
        }
    }
}
