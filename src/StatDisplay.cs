/*
 * Shows one integer stat as a number and a bar filled over the range minValue to maxValue.
 * SetBounds stores that range with padding added. The two-argument Set does nothing here and is
 * for subclasses that show changes.
 */
using UnityEngine;

public class StatDisplay : MonoBehaviour
{
    public TextMesh label;

    public TextMesh valueDisplay;

    public int minValue;

    public int maxValue;

    public ColoredBar bar;

    protected Color baseColor = Color.white;

    public void Set(int currentValue)
    {
        this.valueDisplay.text = currentValue.ToString();
        // The fill is clamped to 0..1, so values outside the padded range show as an empty or a
        // full bar.
        this.SetBarProgress(Mathf.Clamp01(Helper.ProgressWithinBounds(currentValue, this.minValue, this.maxValue)));
    }

    public virtual void Set(int currentValue, int changeValue)
    {
    }

    public void SetBounds(int min, int max)
    {
        int currentSpan = max - min;
        // Each side is widened by 10% of the span, rounded up. Bounds 100..250 give a span of 150
        // and a padding of 15, so the stored range is 85..265.
        this.minValue = min - Mathf.CeilToInt(currentSpan * 0.1f);
        this.maxValue = max + Mathf.CeilToInt(currentSpan * 0.1f);
    }

    public void SetLabelColor(Color color)
    {
        // baseColor is kept so a subclass can put the label colour back after tinting it.
        this.baseColor = color;
        this.label.color = color;
        this.valueDisplay.color = color;
    }

    private void SetBarProgress(float progress)
    {
        this.bar.Set(progress, 0, 0);
    }
}
