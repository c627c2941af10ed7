/*
 * Holds a scrollbar at a fixed size, applying it at start and again each time the scroll position
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;

// Ensures a scrollbar is sized appropriately
public class ScrollbarSizeOverrider : MonoBehaviour
{
    public float size;

    [SerializeField]
    private Scrollbar scrollBar;

    private void Start()
    {
        scrollBar.size = size;
    }

    public void ScrollViewPosChanged(Vector2 pos)
    {
        scrollBar.size = size;
    }
}
