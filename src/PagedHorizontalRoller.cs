/*
 * Turns the free scrolling of HorizontalRoller into page snapping. Releasing after a horizontal
 * drag longer than changePageThreshold moves one page, clamped to the page range, and reports the
 * new page number. Update limits how far a held drag can stray from the current page, and once
 * released it eases currentCoord toward that page's position before applying the move.
 */
using System;
using UnityEngine;

public class PagedHorizontalRoller : HorizontalRoller
{
    private Vector2 initialTouchPoint;

    public int currentPageIndex;

    public float pageWidth;

    public int pageCount;

    public float changePageThreshold;

    private Action<int> onPageChange;

    public void SetOnPageChange(Action<int> onPageChange)
    {
        this.onPageChange = onPageChange;
    }

    public void SetCurrentElement(int element)
    {
        // Sets the index without clamping and without calling the page change callback.
        currentPageIndex = element;
    }

    public override void Pressed(Vector2 touchPoint)
    {
        base.Pressed(touchPoint);
        initialTouchPoint = touchPoint;
    }

    public override void Dragged(Vector2 touchPoint) 
    {        
        if (reverse) {
            speed -= (touchPoint.x - lastTouchPoint.x) * normalizeFactor;
        } else {
            speed += (touchPoint.x - lastTouchPoint.x) * normalizeFactor;
        }

        // Converts the pixel delta to roller units, e.g. a 100 pixel drag with camScale 5 on a
        // 1000 pixel wide screen moves currentCoord by 1.
        currentCoord += (touchPoint.x - lastTouchPoint.x) * 2 * camScale / Screen.width;

        lastTouchPoint = touchPoint;        
    }

    public override void Released()
    {
        base.Released();
        var change = (lastTouchPoint - initialTouchPoint).x;
        if (Mathf.Abs(change) > changePageThreshold)
        {
            // Dragging right (positive change) goes to the previous page, and dragging left goes
            // to the next.
            PageChanged(change > 0 ? -1 : 1);
        }
    }

    private void Update()
    {
        var elementPosition = GetCurrentElementPosition();
        if (isHeld)
        {
            if (currentCoord > end) 
            {
                currentCoord = end;
                speed = 0;
            } 
            else if (currentCoord < start) 
            {
                currentCoord = start;
                speed = 0;
            }
            else if (currentCoord < (elementPosition - changePageThreshold * 2))
            {
                currentCoord = elementPosition - changePageThreshold * 2;
                speed = 0;
            }
            else if (currentCoord > (elementPosition + changePageThreshold * 2))
            {
                currentCoord = elementPosition + changePageThreshold * 2;
                speed = 0;
            }
        }
        else
        {
            // Covers a fraction 0.2 × speedFactor of the remaining distance each frame.
            currentCoord = Mathf.Lerp(currentCoord, elementPosition, 0.2f * speedFactor);
        }
        ApplyMove();
    }

    private void PageChanged(int change)
    {
        var totalChange = change;
        // Clamps to pages 0 to pageCount - 1. The callback gets a one-based number, e.g. index 2
        // reports 3, and fires only when the index actually moves.
        if (currentPageIndex + totalChange < 0)
        {
            totalChange = -currentPageIndex;
        }
        else if (currentPageIndex + totalChange > pageCount - 1)
        {
            totalChange = (pageCount - 1) - currentPageIndex;
        }
        if (totalChange != 0)
        {
            currentPageIndex += totalChange;
            if (onPageChange != null)
            {
                onPageChange(currentPageIndex + 1);
            }
        }
    }

    public void ForceCurrentElementIndex(int elementIndex)
    {
        currentPageIndex = elementIndex;
    }

    private float GetCurrentElementPosition()
    {
        // Pages lie leftward from end, e.g. end 0 and pageWidth 5 put page 2 at -10.
        return end - pageWidth * currentPageIndex;
    }
}
