/*
 * Spawns a colour swatch from a resource prefab; the Color overload then tints its sprite.
 */
using UnityEngine;

public class ColorPickerElement : MonoBehaviour
{
	private const string PrefabPath = "Prefabs/ColorPickerElement";

	public SpriteRenderer sprite;

	public static ColorPickerElement Create()
	{
		return CreationHelper.Spawn<ColorPickerElement>(PrefabPath);
	}

	public static ColorPickerElement Create(Color color)
	{
		ColorPickerElement colorPickerElement = Create();
		colorPickerElement.SetColor(color);
		return colorPickerElement;
	}

	public void SetColor(Color color)
	{
		sprite.color = color;
	}
}
