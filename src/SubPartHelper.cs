/*
 * Parses rarities from strings and lists the sub-part types that carry a stat bonus.
 */
using UnityEngine;

public static class SubPartHelper
{
    public static SubPartRarity ParseRarity(string rarityString)
    {
        int parsed;
        if (!int.TryParse(rarityString, out parsed))
        {
            parsed = 0;
        }
        // The shift and clamp map "0" to 1, "2" to 3 and "9" to 4. Text that is not a number
        // counts as 0 and gives 1.
        parsed++;
        return (SubPartRarity)Mathf.Clamp(parsed, 1, 4);
    }

    public static readonly SubPartType[] validTypes = new SubPartType[] {
		SubPartType.Power,
		SubPartType.Weight,
		SubPartType.Grip,
		SubPartType.Gearbox,
		SubPartType.NitroPower
	};
}
