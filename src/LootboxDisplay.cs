using UnityEngine;

/// <summary>
/// The model of a lootbox: a top and a bottom half whose colour mask is tinted with the box's
/// colour.
/// </summary>
public class LootboxDisplay : MonoBehaviour
{
    public Renderer top;
    public Renderer bottom;

    public void SetMaskColor(Color color)
    {
        top.material.color = color;
        bottom.material.color = color;
    }
}
