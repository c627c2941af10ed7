/*
 * Spawns one item per id in a row under this object, marks one item as selected, and forwards item
 * presses to a single callback supplied from outside.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CompactList : MonoBehaviour
{
	public UnityEngine.Object itemPrefab;

	private Action<string> onItemPressed;

	public List<CompactListItem> items = new List<CompactListItem>();

	public void Create(string[] ids)
	{
		// Each call replaces all earlier items.
		ClearExisting();
		for (int i = 0; i < ids.Length; i++)
		{
			CompactListItem compactListItem = CreationHelper.SpawnLocal<CompactListItem>(itemPrefab, base.transform);
			// Four items of width 50 give a start of -100, placing them at -100, -50, 0 and 50.
			float startX = (float)(-ids.Length) * compactListItem.width / 2f;
			compactListItem.transform.SetLocalPositionX(startX + compactListItem.width * (float)i);
			compactListItem.Setup(this, ids[i]);
			items.Add(compactListItem);
		}
	}

	public void ClearExisting()
	{
		if (items.Count <= 0)
		{
			return;
		}
		foreach (CompactListItem item in items)
		{
			UnityEngine.Object.Destroy(item.gameObject);
		}
		items.Clear();
	}

	public CompactListItem GetItem(string id)
	{
		// Returns the first item with that id, or null when none matches.
		return items.Find((CompactListItem i) => i.itemId == id);
	}

	public void SetActive(bool active)
	{
		base.gameObject.SetActive(active);
	}

	public void SetFirstItemActive()
	{
		for (int i = 0; i < items.Count; i++)
		{
			// The first item is shown at full alpha and the others at half.
			items[i].Toggle(i == 0);
		}
	}

	public void SetItemActive(string id)
	{
		foreach (CompactListItem item in items)
		{
			item.Toggle(item.itemId == id);
		}
	}

	public void SetItemPressedAction(Action<string> onItemPressed)
	{
		this.onItemPressed = onItemPressed;
	}

	public void ItemPressed(string itemId)
	{
		if (onItemPressed != null)
		{
			// Presses are ignored until SetItemPressedAction has supplied a callback.
			onItemPressed(itemId);
		}
	}
}
