/*
 * Holds an array of base materials set on a Unity component.
 */
using UnityEngine;

public class GlobalMaterials : MonoBehaviour
{
	public Material[] baseMaterials;
}
