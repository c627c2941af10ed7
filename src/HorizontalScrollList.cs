using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A row of elements, elementWidth apart, that rolls from element to element. Element 0 sits at
/// end and each next one elementWidth lower, so the far end of the row is start. After release the
/// row settles on the nearest element, which becomes the current one.
/// </summary>
public class HorizontalScrollList : HorizontalRoller
{
    public float elementWidth = 200f;
    public AudioSource tickSound;

    private readonly List<Transform> elements = new List<Transform>();
    private int currentElement;

    public void AddElement(Transform element)
    {
        element.parent = content;
        element.localPosition = new Vector3(elements.Count * elementWidth, 0f, 0f);
        elements.Add(element);
    }

    public void Clear()
    {
        foreach (Transform element in elements)
        {
            Destroy(element.gameObject);
        }
        elements.Clear();
        currentElement = 0;
    }

    /// <summary>
    /// Lets the row roll until its last element.
    /// </summary>
    public void RefreshEnd()
    {
        start = GetElementCoord(Mathf.Max(elements.Count - 1, 0));
    }

    /// <summary>
    /// Lets the row roll only as far as its elements reach past the visible width.
    /// </summary>
    public void FitBoundsToLength()
    {
        start = end - Mathf.Max(elements.Count * elementWidth - 2 * camScale, 0f);
    }

    public void MoveBoundsBack()
    {
        currentCoord = Mathf.Clamp(currentCoord, start, end);
        speed = 0;
        ApplyMove();
    }

    public void FocusElement(int index)
    {
        currentCoord = GetElementCoord(index);
        speed = 0;
        ApplyMove();
    }

    public void ForceCurrentElement(int index, bool playSound)
    {
        if (playSound && index != currentElement && tickSound)
        {
            tickSound.Play();
        }
        currentElement = index;
    }

    protected override void Roll()
    {
        base.Roll();
        if (!isHeld && elements.Count > 0)
        {
            int nearest = Mathf.Clamp(Mathf.RoundToInt((end - currentCoord) / elementWidth), 0, elements.Count - 1);
            ForceCurrentElement(nearest, true);
            if (Mathf.Abs(speed) < 1f)
            {
                float target = Mathf.Clamp(GetElementCoord(currentElement), start, end);
                currentCoord = Mathf.Lerp(currentCoord, target, 0.2f * speedFactor);
            }
        }
    }

    private float GetElementCoord(int index)
    {
        return end - elementWidth * index;
    }
}
