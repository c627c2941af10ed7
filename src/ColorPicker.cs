/*
 * Fills a horizontal scroll list with one swatch per colour and selects the given index.
 */
using UnityEngine;

public class ColorPicker : MonoBehaviour
{
	public HorizontalScrollList scrollList;

	public void Init()
	{
		scrollList.Init();
	}

	public void LoadColors(Color[] colors, int selectedIndex)
	{
		scrollList.Clear();
		for (int i = 0; i < colors.Length; i++)
		{
			ColorPickerElement colorPickerElement = ColorPickerElement.Create(colors[i]);
			scrollList.AddElement(colorPickerElement.transform);
		}
		scrollList.RefreshEnd();
		scrollList.MoveBoundsBack();
		// Both focusing and forcing the current element are needed, and the forced selection is
		// silent.
		scrollList.FocusElement(selectedIndex);
		scrollList.ForceCurrentElement(selectedIndex, playSound: false);
		scrollList.enabled = true;
	}

	public void SetActive(bool active)
	{
		base.gameObject.SetActive(active);
	}
}
