using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scrolling column of friends' boxes in the social rewards pane, one box a friend.
/// </summary>
public class PlayerBoxRoller : VerticalRoller
{
    private const string BoxPrefabPath = "Prefabs/ReturnFavorPlayerBox";

    public float boxHeight = 110f;

    private readonly List<ReturnFavorPlayerBox> boxes = new List<ReturnFavorPlayerBox>();

    public void Clear()
    {
        foreach (ReturnFavorPlayerBox box in boxes)
        {
            Destroy(box.gameObject);
        }
        boxes.Clear();
        end = start;
        MoveToStart();
    }

    /// <summary>
    /// Boxes stack downwards, and the column rolls as far as the last one needs.
    /// </summary>
    public ReturnFavorPlayerBox AddBox(string playerId, string playerName)
    {
        ReturnFavorPlayerBox box = CreationHelper.SpawnLocal<ReturnFavorPlayerBox>(BoxPrefabPath, content, new Vector3(0f, -boxes.Count * boxHeight, 0f));
        box.Set(playerId, playerName);
        boxes.Add(box);
        end = start + Mathf.Max(0f, boxes.Count * boxHeight - 2 * CamSize);
        return box;
    }

    private void MoveToStart()
    {
        currentCoord = start;
        speed = 0;
        ApplyMove();
    }
}
