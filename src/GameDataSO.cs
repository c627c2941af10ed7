/*
 * ScriptableObject asset that wraps a single GameData value.
 */
using UnityEngine;

public class GameDataSO : ScriptableObject
{
    public GameData gameData;
}
