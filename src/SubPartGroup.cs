/*
 * Stores sub-part rarities for each upgrade type packed into one int per type, one decimal digit
 * per slot, with slot 0 as the ones digit and up to five slots. GetPartRarity and SetPartRarity
 * map an UpgradeType to its field through GetRawVal and SetRawVal, then read or replace a single
 * digit. Types outside the seven listed read as 0 and ignore writes, and slots outside 0 to 4
 * return None or do nothing.
 */
using System;
using UnityEngine;

[Serializable]
public class SubPartGroup
{
    // Tags
    private string GetTag()
    {
        return "[SubPartGroup] ";
    }

    // Variables
#region Values

    private static readonly int[] slotMults = { 1, 10, 100, 1000, 10000 };
    public          int           engine;
    public          int           turbo;
    public          int           intake;
    public          int           nitro;
    public          int           body;
    public          int           tires;
    public          int           gearbox;
#endregion

#region Functions

    public SubPartRarity GetPartRarity(UpgradeType type, int slot)
    {
        if (slot > slotMults.Length - 1 || slot < 0)
            return SubPartRarity.None;

        int val = GetRawVal(type);
        // Shifts the slot's digit down and keeps only it: engine 302 gives slot 0 = 2, slot 1 = 0,
        // slot 2 = 3.
        return (SubPartRarity) (val / slotMults[slot] % 10);
    }

    public void SetPartRarity(UpgradeType type, int slot, SubPartRarity rarity)
    {
        if (slot > slotMults.Length - 1 || slot < 0)
            return;

        int from = GetRawVal(type);
        int slotMult = slotMults[slot];
        // Clears the old digit before adding the new one; below slotMult that digit is already 0,
        // so the subtraction is skipped. Engine 302 with slot 0 set to 1 becomes 302 - 2 + 1 =
        // 301. Rarity values must stay within 0 to 9 to fit a single digit.
        if (from >= slotMult)
        {
            int prevValue = (from / slotMult % 10) * slotMult;
            from -= prevValue;
        }
        from += (int) rarity * slotMult;
        SetRawVal(type, from);
    }

    private int GetRawVal(UpgradeType type)
    {
        switch (type)
        {
            case UpgradeType.Engine:
                return engine;

            case UpgradeType.Turbo:
                return turbo;

            case UpgradeType.Intake:
                return intake;

            case UpgradeType.Nitro:
                return nitro;

            case UpgradeType.Body:
                return body;

            case UpgradeType.Tires:
                return tires;

            case UpgradeType.Gearbox:
                return gearbox;

            default:
                return 0;
        }
    }

    private void SetRawVal(UpgradeType type, int val)
    {
        switch (type)
        {
            case UpgradeType.Engine:
                engine = val;
                break;

            case UpgradeType.Turbo:
                turbo = val;
                break;

            case UpgradeType.Intake:
                intake = val;
                break;

            case UpgradeType.Nitro:
                nitro = val;
                break;

            case UpgradeType.Body:
                body = val;
                break;

            case UpgradeType.Tires:
                tires = val;
                break;

            case UpgradeType.Gearbox:
                gearbox = val;
                break;
        }
    }

    public SubPartGroup Clone()
    {
        // A shallow copy suffices because every instance field is an int, so the clone changes
        // independently of the source.
        return (SubPartGroup) MemberwiseClone();
    }

    public static SubPartGroup GetMax()
    {
        SubPartGroup ret = new SubPartGroup();
        int maxRarity = (int) SubPartRarity.Epic;
        // Fills slots 0 to 3 with the Epic digit, so a rarity value r gives the digits rrrr; slot
        // 4 stays 0.
        int maxValue = maxRarity + maxRarity * 10 + maxRarity * 100 + maxRarity * 1000;
        ret.engine = ret.turbo = ret.intake = ret.nitro = ret.body = ret.tires = ret.gearbox = maxValue;
        return ret;
    }
#endregion
}
