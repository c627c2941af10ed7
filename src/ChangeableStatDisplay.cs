/*
 * Shows a stat's current value and, when a change is pending, its size, with a colour and an arrow
 * that mark whether the change helps or hurts. lowerIsBetter flips that judgement, so a drop
 * counts as a gain. The inherited bar gets three parts: the kept base, then gain and loss slices
 * measured against the padded min/max range from StatDisplay.SetBounds.
 */
using UnityEngine;

public class ChangeableStatDisplay : StatDisplay
{
    public bool lowerIsBetter;

    public GameObject changeGroup;

    public TextMesh changeDisplay;

    public SpriteRenderer changeArrowRenderer;

    public TextMesh labelDisplay;

    Color improvementColor = new Color(0.55f, 0.68f, 0.4f);

    Color regressionColor = new Color(0.91f, 0.34f, 0.25f);

    public override void Set(int currentValue, int changeValue)
    {
        this.valueDisplay.text = currentValue.ToString("n0", FormatHelper.numberFormatter);

        // A zero change hides the whole change group and puts the label back to baseColor. Only
        // the absolute amount is written out, so the sign is shown only by the arrow and the
        // colour.
        this.changeGroup.SetActive(changeValue != 0);
        if (changeValue != 0)
        {
            this.changeDisplay.text = Mathf.Abs(changeValue).ToString();
            // XOR with lowerIsBetter decides good or bad. For example, change -5 with
            // lowerIsBetter true gives false ^ true = true, so the improvement colour and the up
            // arrow are used.
            this.changeDisplay.color = changeValue > 0 ^ this.lowerIsBetter ? this.improvementColor : this.regressionColor;
            this.labelDisplay.color = changeValue > 0 ^ this.lowerIsBetter ? this.improvementColor : this.regressionColor;
            this.changeArrowRenderer.sprite = changeValue > 0 ^ this.lowerIsBetter ? 
                MenuSprites.Instance.arrowUp : MenuSprites.Instance.arrowDown;
        }
        else
        {
            this.labelDisplay.color = this.baseColor;
        }
        
        float fullRange = this.maxValue - this.minValue;
        var baseProgress = Mathf.Clamp01(Helper.ProgressWithinBounds(currentValue, this.minValue, this.maxValue));
        // An int divided by the float range gives float division. With min 0, max 100 and change
        // +10, improvedProgress is 0.1.
        var improvedProgress = changeValue > 0 ? changeValue / fullRange : 0;
        var regressionProgress = changeValue < 0 ? -changeValue / fullRange : 0;

        if(!this.lowerIsBetter)
        {
            // The loss is taken out of the base so the loss slice sits inside the current value.
            // With current 60 and change -10 over 0..100, the result is base 0.5 and loss 0.1,
            // which becomes bar.Set(0.5, 0, 0.1).
            baseProgress -= regressionProgress;
            SetBarProgress(baseProgress, improvedProgress, regressionProgress);
        }
        else
        {
            // The base is worked out the same way, but the two slices trade places, so
            // bar.Set(0.5, 0.1, 0) is used when lower is better.
            baseProgress -= regressionProgress;
            this.SetBarProgress(baseProgress, regressionProgress, improvedProgress);
        }
    }

    private void SetBarProgress(float mainProgress, float secondaryProgress, float tertiaryProgress)
    {
        this.bar.Set(mainProgress, secondaryProgress, tertiaryProgress);
    }
}
