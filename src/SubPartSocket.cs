/*
 * Data for one socket of an UpgradeGroup: a required level, a part type and the SubPart entries
 * that match it.
 */
using System;

[Serializable]
public class SubPartSocket
{
	public int requiredLevel;
	public SubPartType partType;

	public SubPart[] matchingSubParts;
}
