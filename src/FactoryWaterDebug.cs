/*
 * Component holding one public water GameObject reference.
 */
using UnityEngine;

public class FactoryWaterDebug : MonoBehaviour
{
    public GameObject water;
}
