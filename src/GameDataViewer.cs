/*
 * Component that holds a single public GameData field.
 */
using UnityEngine;

public class GameDataViewer : MonoBehaviour
{
    public GameData data;
}
