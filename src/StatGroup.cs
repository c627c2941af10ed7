/*
 * Serializable value type holding six integer car stats, with component-wise addition,
 * subtraction, integer scaling and per-stat Min and Max, so stat sets can be combined as single
 * values. Every operation builds a new StatGroup and leaves its operands unchanged.
 */
using System;
using UnityEngine;

[Serializable]
public struct StatGroup
{
    /// <summary>
    /// Fields are public and unbounded; no operation here clamps them, so results can be negative.
    /// </summary>
    public int power;
    public int weight;
    public int grip;
    public int gearbox;
    public int nitroTime;
    public int nitroPower;

    public StatGroup(int power, int weight, int grip, int gearbox, int nitroTime, int nitroPower)
    {
        this.power       = power;
        this.weight      = weight;
        this.grip        = grip;
        this.gearbox     = gearbox;
        this.nitroTime   = nitroTime;
        this.nitroPower = nitroPower;
    }


    public override string ToString()
    {
        return $"[StatGroup: power={power}, weight={weight}, grip={grip}, gearbox={gearbox}, nitroTime={nitroTime}, nitroPower={nitroPower}]";
    }

    /// <summary>
    /// Adds each stat to its counterpart, so power 5 plus power 3 gives power 8; the arithmetic is
    /// unchecked by default, so a sum beyond int range wraps.
    /// </summary>
    public static StatGroup operator +(StatGroup stat1, StatGroup stat2)
    {
        return new StatGroup(stat1.power + stat2.power,
                             stat1.weight + stat2.weight,
                             stat1.grip + stat2.grip,
                             stat1.gearbox + stat2.gearbox,
                             stat1.nitroTime + stat2.nitroTime,
                             stat1.nitroPower + stat2.nitroPower);
    }

    /// <summary>
    /// Component-wise difference; any stat lower in stat1 than in stat2 comes out negative.
    /// </summary>
    public static StatGroup operator -(StatGroup stat1, StatGroup stat2)
    {
        return new StatGroup(stat1.power - stat2.power,
                             stat1.weight - stat2.weight,
                             stat1.grip - stat2.grip,
                             stat1.gearbox - stat2.gearbox,
                             stat1.nitroTime - stat2.nitroTime,
                             stat1.nitroPower - stat2.nitroPower);
    }

    /// <summary>
    /// Scales every stat by the same integer factor; a factor of 0 zeroes all six and a negative
    /// factor flips their signs.
    /// </summary>
    public static StatGroup operator *(StatGroup stat, int number)
    {
        return new StatGroup(stat.power * number,
                             stat.weight * number,
                             stat.grip * number,
                             stat.gearbox * number,
                             stat.nitroTime * number,
                             stat.nitroPower * number);
    }

    /// <summary>
    /// Picks the smaller value per stat independently, so the result can mix stats from both
    /// inputs: power 5 and 3 with grip 2 and 4 give power 3 and grip 2.
    /// </summary>
    public static StatGroup Min(StatGroup stat1, StatGroup stat2)
    {
        return new StatGroup(stat1.power < stat2.power ? stat1.power : stat2.power,
                             stat1.weight < stat2.weight ? stat1.weight : stat2.weight,
                             stat1.grip < stat2.grip ? stat1.grip : stat2.grip,
                             stat1.gearbox < stat2.gearbox ? stat1.gearbox : stat2.gearbox,
                             stat1.nitroTime < stat2.nitroTime ? stat1.nitroTime : stat2.nitroTime,
                             stat1.nitroPower < stat2.nitroPower ? stat1.nitroPower : stat2.nitroPower);
    }

    /// <summary>
    /// Per-stat larger value, mirroring Min: power 5 and 3 with grip 2 and 4 give power 5 and grip
    /// 4.
    /// </summary>
    public static StatGroup Max(StatGroup stat1, StatGroup stat2)
    {
        return new StatGroup(stat1.power > stat2.power ? stat1.power : stat2.power,
                             stat1.weight > stat2.weight ? stat1.weight : stat2.weight,
                             stat1.grip > stat2.grip ? stat1.grip : stat2.grip,
                             stat1.gearbox > stat2.gearbox ? stat1.gearbox : stat2.gearbox,
                             stat1.nitroTime > stat2.nitroTime ? stat1.nitroTime : stat2.nitroTime,
                             stat1.nitroPower > stat2.nitroPower ? stat1.nitroPower : stat2.nitroPower);
    }
}
