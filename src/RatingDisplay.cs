/*
 * Shows a rating number, either plainly or as an old-to-new upgrade where the number shifts to
 * upgradePosition and upgradeGroup shows the new rating in toDisplay. The animated versions also
 * run a DOTween sequence that pulses the group, lights the underlay and counts the number up or
 * down. Each animation kills the last one if it is still playing, and the seq field keeps the
 * sequence between calls.
 */
using DG.Tweening;
using UnityEngine;

public class RatingDisplay : MonoBehaviour
{
    public TextMesh label;

    public TextMesh display;

    public SpriteRenderer underlay;

    public Transform displayGroup;

    public Color litColor;

    private Sequence seq;

    public GameObject upgradeGroup;

    public TextMesh toDisplay;
    public float upgradePosition;

    /// <summary>
    /// Puts the number back at x = 0 and hides the upgrade group. upgradeGroup is optional, so it
    /// is checked before use.
    /// </summary>
    public void Set(int rating)
    {
        this.display.transform.SetLocalPositionX(0);
        this.display.text = rating.ToString();
        if(upgradeGroup)
            upgradeGroup.SetActive(false);
    }

    public void Set(int oldRating, int newRating)
    {
        // Equal ratings fall back to the plain single-value layout.
        if(oldRating == newRating)
            this.Set(oldRating);

        else
        {
            this.display.transform.SetLocalPositionX(upgradePosition);
            if(upgradeGroup)
                upgradeGroup.SetActive(true);
            this.display.text = oldRating.ToString();
            this.toDisplay.text = newRating.ToString();
        }
    }

    public void SetAnimated(int ratingFrom, int ratingTo)
    {
        this.display.transform.SetLocalPositionX(0);
        if(upgradeGroup)
            upgradeGroup.SetActive(false);

        Animate(ratingFrom, ratingTo);
    }

    public void SetAnimated(int ratingFrom, int ratingTo, int newRating)
    {
        this.display.transform.SetLocalPositionX(upgradePosition);
        if(upgradeGroup)
            upgradeGroup.SetActive(true);

        Animate(ratingFrom, ratingTo);

        this.toDisplay.text = newRating.ToString();
    }

    private void Animate(int ratingFrom, int ratingTo)
    {
        // A running sequence is killed so two tweens never write to display.text or the scale at
        // the same moment.
        if(this.seq != null && this.seq.IsActive() && this.seq.IsPlaying()) this.seq.Kill();

        this.display.text = ratingFrom.ToString();

        // The timeline runs like this: 0 to 0.2 s scale up to 1.3 and light the underlay, 0 to 0.3
        // s count the text, a hold until 0.6 s, then scale back and fade the underlay to white by
        // 0.8 s.
        this.seq = DOTween.Sequence();
        this.seq.Append(this.displayGroup.DOScale(1.3f * Vector3.one, 0.2f));
        this.seq.Join(this.underlay.DOColor(this.litColor, 0.2f));
        // The tween moves a float, which is rounded on every update, so the text always shows
        // whole numbers.
        this.seq.Join(DOTween.To(x => this.display.text = Mathf.RoundToInt(x).ToString(), ratingFrom, ratingTo, 0.3f));
        this.seq.AppendInterval(0.3f);

        this.seq.Append(this.displayGroup.DOScale(Vector3.one, 0.2f));
        this.seq.Join(this.underlay.DOColor(Color.white, 0.2f));
    }
}
