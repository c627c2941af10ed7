/*
 * Handles the power, weight, grip and gearbox displays as one group, plus an optional
 * RatingDisplay. Bounds come from GameData per car tier, and values, value/change pairs and label
 * colours are passed on to every stat. The rating calls do nothing when no RatingDisplay is
 * assigned, so the group works with or without one. The bounds should be set before the values,
 * because Set uses whatever range each display holds at that moment.
 */
using UnityEngine;

public class StatDisplayGroup : MonoBehaviour
{
    public StatDisplay power;

    public StatDisplay weight;

    public StatDisplay grip;

    public StatDisplay gearbox;

    public RatingDisplay ratingDisplay;

    public void SetBoundsForTier(int tier)
    {
        StatDisplayBounds[] bounds = GameData.instance.statDisplayBounds;
        // Tiers count from 1 into the bounds array. With 3 entries, tier 4 gives 3 >= 3, so the
        // method returns and the earlier bounds stay as they were.
        if (tier - 1 >= bounds.Length)
        {
            return;
        }

        StatDisplayBounds tierBounds = bounds[tier - 1];
        this.power.SetBounds(tierBounds.min.power, tierBounds.max.power);
        this.weight.SetBounds(tierBounds.min.weight, tierBounds.max.weight);
        this.grip.SetBounds(tierBounds.min.grip, tierBounds.max.grip);
        this.gearbox.SetBounds(tierBounds.min.gearbox, tierBounds.max.gearbox);
    }

    public void Set(StatGroup current)
    {
        this.power.Set(current.power);
        this.weight.Set(current.weight);
        this.grip.Set(current.grip);
        this.gearbox.Set(current.gearbox);
    }

    public void Set(StatGroup current, StatGroup change)
    {
        // Each stat gets its own current value and change. Only subclasses such as
        // ChangeableStatDisplay do anything with the change.
        this.power.Set(current.power, change.power);
        this.weight.Set(current.weight, change.weight);
        this.grip.Set(current.grip, change.grip);
        this.gearbox.Set(current.gearbox, change.gearbox);
    }

    public void SetLabelColor(Color color)
    {
        // The rating label, when there is one, is coloured directly because RatingDisplay has no
        // SetLabelColor.
        if (this.ratingDisplay)
            this.ratingDisplay.label.color = color;
        this.power.SetLabelColor(color);
        this.weight.SetLabelColor(color);
        this.grip.SetLabelColor(color);
        this.gearbox.SetLabelColor(color);
    }

    public void SetRating(int rating)
    {
        if (this.ratingDisplay)
            this.ratingDisplay.Set(rating);
    }

    public void SetRating(int oldRating, int newRating)
    {
        if (this.ratingDisplay)
            this.ratingDisplay.Set(oldRating, newRating);
    }

    public void SetRatingAnimated(int ratingFrom, int ratingTo)
    {
        if (this.ratingDisplay)
            this.ratingDisplay.SetAnimated(ratingFrom, ratingTo);
    }

    public void SetRatingAnimated(int ratingFrom, int ratingTo, int ratingNew)
    {
        if (this.ratingDisplay)
            this.ratingDisplay.SetAnimated(ratingFrom, ratingTo, ratingNew);
    }

    public void SetActive(bool active)
    {
        this.gameObject.SetActive(active);
    }
}
