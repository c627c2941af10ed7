/*
 * Holds one integer level for each of the seven upgrade kinds. Any level can be read or written by
 * UpgradeType through the indexer, next to the plain fields. The constructor takes the levels in
 * enum order, and ToString prints all seven.
 */
using System;

/// <summary>
/// One upgrade level per UpgradeType. A value type, so a copy can be edited without touching the
/// original.
/// </summary>
[Serializable]
public struct UpgradeVals
{
    public int engine;
    public int turbo;
    public int intake;
    public int nitro;
    public int body;
    public int tires;
    public int gearbox;

    public UpgradeVals(int engine, int turbo, int intake, int nitro, int body, int tires, int gearbox)
    {
        this.engine = engine;
        this.turbo = turbo;
        this.intake = intake;
        this.nitro = nitro;
        this.body = body;
        this.tires = tires;
        this.gearbox = gearbox;
    }

    /// <summary>
    /// Each enum value maps to its own field. A value outside the seven declared ones, such as a
    /// cast int 7, throws ArgumentOutOfRangeException.
    /// </summary>
    public int this[UpgradeType type]
    {
        get
        {
            switch (type)
            {
                case UpgradeType.Engine: return engine;
                case UpgradeType.Turbo: return turbo;
                case UpgradeType.Intake: return intake;
                case UpgradeType.Nitro: return nitro;
                case UpgradeType.Body: return body;
                case UpgradeType.Tires: return tires;
                case UpgradeType.Gearbox: return gearbox;
                default: throw new ArgumentOutOfRangeException(nameof(type));
            }
        }
        // Because this is a struct, setting through the indexer on a copy, such as a value read
        // from a property, changes only that copy.
        set
        {
            switch (type)
            {
                case UpgradeType.Engine: engine = value; break;
                case UpgradeType.Turbo: turbo = value; break;
                case UpgradeType.Intake: intake = value; break;
                case UpgradeType.Nitro: nitro = value; break;
                case UpgradeType.Body: body = value; break;
                case UpgradeType.Tires: tires = value; break;
                case UpgradeType.Gearbox: gearbox = value; break;
                default: throw new ArgumentOutOfRangeException(nameof(type));
            }
        }
    }

    public override string ToString()
    {
        return $"[UpgradeVals: engine={engine}, turbo={turbo}, intake={intake}, nitro={nitro}, body={body}, tires={tires}, gearbox={gearbox}]";
    }
}
