/*
 * Describes one sub-part: its tier, type, rarity and the stat bonus it gives. GetStats turns the
 * type into a StatGroup that holds the bonus in one position. GenerateInvId builds an inventory
 * key from tier, type and rarity.
 */
using System;

[Serializable]
public class SubPart
{
	public const int NullPartId = 0;
	public const int MaxSlot = 4;

	public int id;
	public int tier;
	public SubPartType type;
    public SubPartRarity rarity;
    public int bonus;
    public int rating;
    public int sellPriceSoft;
    public string invId;

	public bool IsValid()
	{
		// An id of 0 (NullPartId) marks an empty part.
		return id != NullPartId;
	}

    public StatGroup GetStats()
    {
        // Each type places bonus in one StatGroup constructor position, and NitroPower uses the
        // sixth. Locked and any other type give an empty group.
        switch (type)
        {
            case SubPartType.Locked: return new StatGroup();
            case SubPartType.Power: return new StatGroup(bonus, 0, 0, 0, 0, 0);
            case SubPartType.Weight: return new StatGroup(0, bonus, 0, 0, 0, 0);
            case SubPartType.Grip: return new StatGroup(0, 0, bonus, 0, 0, 0);
            case SubPartType.Gearbox: return new StatGroup(0, 0, 0, bonus, 0, 0);
            case SubPartType.NitroPower: return new StatGroup(0, 0, 0, 0, 0, bonus);
            default: return new StatGroup();
        }
    }

    public static string GenerateInvId(SubPart subPart)
    {
        // For example, tier 2, type value 3 and rarity value 1 give "sp_2_3_1".
        return "sp_" + subPart.tier + "_" + ((int)subPart.type) + "_" + ((int)subPart.rarity);
    }
}
