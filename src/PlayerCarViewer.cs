/*
 * Component that holds a single public PlayerCar reference.
 */
using UnityEngine;

public class PlayerCarViewer : MonoBehaviour
{
    public PlayerCar playerCar;
}
