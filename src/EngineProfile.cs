/*
 * Describes a car's gearing as a list of GearData entries. Each entry has a speed band, marker
 * speeds inside that band, and an RPM range. The RPM properties place a marker speed inside the
 * band and map it onto the RPM range.
 */
using System;
using Extensions.Printables;

[Serializable]
public class EngineProfile
{
	[Serializable]
    public class GearData
    {
        public int gear;
        public int minSpeed;
        public int earlySpeed;
        public int goodSpeed;
        public int perfectSpeed;
        public int overSpeed;
        public int maxSpeed;
        public int minRPM;
        public int maxRPM;

        /// <summary>
        /// Leaves every field at 0.
        /// </summary>
        public GearData() { }

        public GearData(int gear, int minSpeed, int maxSpeed)
        {
            this.gear = gear;
            this.minSpeed = minSpeed;
            this.maxSpeed = maxSpeed;
        }

        /// <summary>
        /// Copies all nine int fields, so the copy does not change when the source does.
        /// </summary>
        public GearData(GearData gearData)
        {
            this.gear = gearData.gear;
            this.minSpeed = gearData.minSpeed;
            this.earlySpeed = gearData.earlySpeed;
            this.goodSpeed = gearData.goodSpeed;
            this.perfectSpeed = gearData.perfectSpeed;
            this.overSpeed = gearData.overSpeed;
            this.maxSpeed = gearData.maxSpeed;
            this.minRPM = gearData.minRPM;
            this.maxRPM = gearData.maxRPM;
        }

        public int EarlyRPM
        {
            get { return GetRPM(earlySpeed); }
        }

        public int GoodRPM
        {
            get { return GetRPM(goodSpeed); }
        }

        public int PerfectRPM
        {
            get { return GetRPM(perfectSpeed); }
        }

        public int OverRPM
        {
            get { return GetRPM(overSpeed); }
        }

        private int GetRPM(int targetSpeed)
        {
            return GetRPM(minRPM, maxRPM, minSpeed, maxSpeed, targetSpeed);
        }

        /// <summary>
        /// ClampedILerp places targetSpeed inside minSpeed..maxSpeed. Lerp takes that position
        /// between minRpm and maxRpm, and ToInt converts the result.
        /// </summary>
        private int GetRPM(int minRpm, int maxRpm, int minSpeed, int maxSpeed, int targetSpeed)
        {
            return MathFInt.Lerp(minRpm, maxRpm, MathFInt.ClampedILerp(targetSpeed, minSpeed, maxSpeed)).ToInt();
        }

        public override string ToString()
        {
            return string.Format("[GearData: gear={0}, minSpeed={1}, earlySpeed={2}, goodSpeed={3}, perfectSpeed={4}, overSpeed={5}, maxSpeed={6}, minRPM={7}, maxRPM={8}]", gear, minSpeed, earlySpeed, goodSpeed, perfectSpeed, overSpeed, maxSpeed, minRPM, maxRPM);
        }
    }

    public int upgradeLevel;
    /// <summary>
    /// These defaults set only gear, minSpeed and maxSpeed. The marker speeds and the RPM bounds
    /// stay 0. Gears 0 and 1 share the 0..29 band.
    /// </summary>
    public GearData[] gearData = new GearData[] {
        new GearData(0, 0, 29),
        new GearData(1, 0, 29),
        new GearData(2, 0, 45),
        new GearData(3, 0, 68),
        new GearData(4, 0, 93),
        new GearData(5, 0, 120)
    };

    /// <summary>
    /// Counts gear 0 too, so the default array gives 6.
    /// </summary>
    public int GearCount
    {
        get
        {
            return gearData.Length;
        }
    }

    public override string ToString()
    {
        return string.Format("[EngineProfile: gearData={0}]", gearData.ToPrintableString());
    }
}
