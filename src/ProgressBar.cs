using UnityEngine;

/// <summary>
/// A bar whose X scale is a 0..1 share of the scale it was set up with.
/// </summary>
public class ProgressBar : MonoBehaviour
{
    public Transform bar;

    private Vector3 fullScale;
    private bool initialized;

    public void Init()
    {
        if (!initialized)
        {
            fullScale = bar.localScale;
            initialized = true;
        }
    }

    public void Set(float progress)
    {
        Init();
        bar.localScale = new Vector3(fullScale.x * Mathf.Clamp01(progress), fullScale.y, fullScale.z);
    }
}
