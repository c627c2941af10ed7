/*
 * Holds serializable settings and race definitions for a racing game, and tracks the player's
 * progress through groups of races. RaceGroup<T> owns an array of races, and its Setup stamps the
 * group's tier and default name and description ids into each race. Subclasses then walk that
 * array with a step counter that they save and restore as a plain integer string. Boss groups
 * split their steps among four bosses, while daily groups hand all their state to DailyManager.
 * Race and opponent clones each get their own Opponent and CarParams objects, so a copy can be
 * changed without touching the source data.
 */
using System;
using UnityEngine;
using MIVEFEN.Localization;

[Serializable]
public class MechanicData
{
    public int fullRefillCost = 6;
    public int helpPowerMultiplierPercent = 105;
    public int fuelPerVidAd = 1;
    /// <summary>
    /// Starts as an empty array rather than null, so a fresh instance has zero boosts.
    /// </summary>
    public MechanicHelpData[] boosts = new MechanicHelpData[0];
}

[Serializable]
public class MechanicHelpData
{
    public int premiumCost;
    public int raceCount;

    public MechanicHelpData()
    {
    }

    public MechanicHelpData(int premiumCost, int raceCount)
    {
        this.premiumCost = premiumCost;
        this.raceCount = raceCount;
    }
}

[Serializable]
public class OpponentNames
{
    public string[] names;
    public string[] koNames;
    public string[] jpNames;

    /// <summary>
    /// Picks koNames for language id "ko", jpNames for "jp" and the default list for any other id.
    /// These are the same ids InfluenceRaceGroup.RefreshNames checks.
    /// </summary>
    public string GetRandom()
    {
        if (LocalizationManager.CurrentLangId == "ko")
            return this.koNames.GetRandom();
        if (LocalizationManager.CurrentLangId == "jp")
            return this.jpNames.GetRandom();
        return this.names.GetRandom();
    }
}

[Serializable]
public class IntRange
{
    public int min;
    public int max;

    public IntRange()
    {
    }

    public IntRange(int min, int max)
    {
        this.min = min;
        this.max = max;
    }

    public bool ContainsValue(int val, bool inclusive = true)
    {
        // With min 2 and max 5, the value 5 passes when inclusive is true and fails when it is
        // false. The value 2 behaves the same way at the lower end.
        return inclusive ? val >= this.min && val <= this.max : val > this.min && val < this.max;
    }

    public int ClampValue(int val)
    {
        // The max test runs first, so with min 2 and max 5 the value 7 gives 5, 1 gives 2 and 3
        // stays 3.
        return val <= this.max ? (val >= this.min ? val : this.min) : this.max;
    }

    public float Lerp(float progress)
    {
        return Mathf.Lerp(this.min, this.max, progress);
    }

    public int LerpInt(float progress)
    {
        // The cast truncates toward zero, so with min 0 and max 10, a progress of 0.49 gives 4.9
        // and then 4.
        return (int) this.Lerp(progress);
    }

    public float ILerp(int val)
    {
        // Mathf.InverseLerp clamps the result to 0..1, so values outside the range map to 0 or 1.
        return Mathf.InverseLerp(this.min, this.max, val);
    }

    public override string ToString()
    {
        return this.min.ToString() + "-" + this.max.ToString();
    }

    public IntRange Clone()
    {
        return new IntRange(this.min, this.max);
    }
}

[Serializable]
public class StartingCurrencyData
{
    public int cashAmount;
    public int premiumAmount;
    public int versusAmount;
}

[Serializable]
public class StatDisplayBounds
{
    public int tier;
    public StatGroup min;
    public StatGroup max;
}

[Serializable]
public class PlayerLevelData
{
    public int xpToNextLevel;
    public int reward;
    public bool refillFuel;

    public PlayerLevelData(int xp, int reward, bool refillFuel)
    {
        this.xpToNextLevel = xp;
        this.reward = reward;
        this.refillFuel = refillFuel;
    }

    public PlayerLevelData()
    {
    }
}

[Serializable]
public class PowerCompressionVals
{
    public int start;
    public int end;
    public int target;
    public FInt factor;

    public PowerCompressionVals(int start, int end, int target)
    {
        this.start = start;
        this.end = end;
        this.target = target;
        // Computes factor at once, so an instance built with this constructor is ready for
        // GetCompressedValue.
        this.Refresh();
    }

    public PowerCompressionVals()
    {
    }

    /// <summary>
    /// Clamps the input into start..end, scales its distance above start by factor, then adds start
    /// back, so start maps to start and end maps to target. With start 100, end 200 and target 150,
    /// factor is 0.5. An input of 180 gives 80 * 0.5 + 100 = 140, and 250 clamps to 200 and gives
    /// 150.
    /// </summary>
    public int GetCompressedValue(int inputVal)
    {
        return ((MathFInt.Clamp(inputVal, this.start, this.end) - this.start) * this.factor + this.start).ToInt();
    }

    /// <summary>
    /// Must run again after start, end or target change. The parameterless constructor leaves
    /// factor unset, so deserialized instances need this call before compressing. End must differ
    /// from start, because their difference is the divisor.
    /// </summary>
    public void Refresh()
    {
        this.factor = (FInt) (this.target - this.start) / (this.end - this.start);
    }
}

[Serializable]
public class BossRaceData : RaceData
{
    private bool beaten;
    public string picIdOverride;
    public string winTextId;
    public string loseTextId;
    public string entryTextId;

    public override RaceVariant Variant => RaceVariant.Boss;
}

public struct BossCompletion
{
    public int currentStep;
    public int totalSteps;
    public bool isLast;

    public BossCompletion(int currentStep, int totalSteps)
    {
        this.currentStep = currentStep;
        this.totalSteps = totalSteps;
        this.isLast = false;
    }

    public BossCompletion(int currentStep, int totalSteps, bool isLast)
    {
        this.currentStep = currentStep;
        this.totalSteps = totalSteps;
        this.isLast = isLast;
    }
}

[Serializable]
public class BossRaceGroup : RaceGroup<BossRaceData>
{
    public string[] bossPicIds;
    /// <summary>
    /// Per-boss race counts. The totals array below holds their running sums, so boss i's races end
    /// at step bossStepTotals[i].
    /// </summary>
    private int[] bossStepCounts = new int[4]{ 2, 2, 2, 3 };
    private int[] bossStepTotals = new int[4]{ 2, 4, 6, 9 };

    public BossRaceGroup() => this.mapPosition = new Vector2(0.0f, 0.0f);

    public int CurrentTotalStep { get; set; }

    public int MaxStep => this.races.Length;

    /// <summary>
    /// Starts at the last boss and steps down while the previous boss's total is still above the
    /// step. Step 5 stops at boss 2 because the total 4 is not above 5, step 6 gives boss 3, and
    /// step 0 gives boss 0.
    /// </summary>
    public int CurrentBoss
    {
        get
        {
            int currentBoss = this.bossStepTotals.Length - 1;
            for (int step = this.CurrentTotalStep; currentBoss > 0 && this.bossStepTotals[currentBoss - 1] > step; --currentBoss)
            {
            }
            return currentBoss;
        }
    }

    /// <summary>
    /// Same search as CurrentBoss, but one step back and floored at 0. It names the boss whose race
    /// was most recently passed.
    /// </summary>
    public int LastBoss
    {
        get
        {
            int lastBoss = this.bossStepTotals.Length - 1;
            for (int step = Mathf.Max(this.CurrentTotalStep - 1, 0); lastBoss > 0 && this.bossStepTotals[lastBoss - 1] > step; --lastBoss)
            {
            }
            return lastBoss;
        }
    }

    /// <summary>
    /// Meant to be read after Advance. It briefly moves the step back one so CurrentBoss points at
    /// the race just finished, then restores the step. With CurrentTotalStep 5, step 4 falls in
    /// boss 2, giving stepInBoss 4 - 4 = 0 out of 2.
    /// </summary>
    public BossCompletion GetLastBossCompletion()
    {
        --this.CurrentTotalStep;
        int boss = this.CurrentBoss;
        int stepInBoss = 0;
        if (boss == 0)
            stepInBoss = this.CurrentTotalStep;
        else
            stepInBoss = this.CurrentTotalStep - this.bossStepTotals[boss - 1];
        ++this.CurrentTotalStep;
        // isLast tells whether the race just finished, one step before the restored step, was the
        // group's last.
        return new BossCompletion(stepInBoss, this.bossStepCounts[boss], this.CurrentTotalStep >= this.MaxStep);
    }

    /// <summary>
    /// isLast marks the final race of the group before it is run. With nine races at step 8, this
    /// gives boss 3, stepInBoss 8 - 6 = 2 of 3, and isLast true.
    /// </summary>
    public BossCompletion GetCurrentBossCompletion()
    {
        int boss = this.CurrentBoss;
        int stepInBoss = 0;
        if (boss == 0)
            stepInBoss = this.CurrentTotalStep;
        else
            stepInBoss = this.CurrentTotalStep - this.bossStepTotals[boss - 1];
        return new BossCompletion(stepInBoss, this.bossStepCounts[boss], this.CurrentTotalStep >= this.MaxStep - 1);
    }

    public override BossRaceData GetCurrentRace()
    {
        // Once every race is done, the step equals MaxStep, and the index is clamped so the last
        // race is returned instead of reading past the array. With nine races, step 9 gives
        // races[8].
        return this.CurrentTotalStep >= this.MaxStep ? this.races[Mathf.Min(this.CurrentTotalStep, this.MaxStep - 1)] : this.races[this.CurrentTotalStep];
    }

    /// <summary>
    /// Returns false and leaves the step unchanged once all races are done, so the counter never
    /// passes MaxStep.
    /// </summary>
    public bool Advance()
    {
        if (this.CurrentTotalStep >= this.MaxStep)
            return false;
        ++this.CurrentTotalStep;
        return true;
    }

    public bool IsCompleted()
    {
        return this.CurrentTotalStep >= this.MaxStep;
    }

    /// <summary>
    /// Records the final race of each boss, at index bossStepTotals[i] - 1. This needs at least
    /// nine races, because the last total is 9.
    /// </summary>
    public override void Setup(int tier)
    {
        base.Setup(tier);
        this.bossPicIds = new string[this.bossStepTotals.Length];
        for (int index = 0; index < this.bossStepTotals.Length; ++index)
            this.bossPicIds[index] = this.races[this.bossStepTotals[index] - 1].picIdOverride;
    }

    public override string DefaultNameId => "map_label_boss";

    public override string DefaultDescriptionId => "map_desc_boss";

    /// <summary>
    /// A group with one race or fewer can never be raced.
    /// </summary>
    public override bool CanRace()
    {
        return this.MaxStep > 1 && this.IsUnlocked && !this.IsCompleted();
    }

    public override string GetSaveString()
    {
        return this.CurrentTotalStep.ToString();
    }

    /// <summary>
    /// int.Parse throws FormatException when the saved text is not an integer.
    /// </summary>
    public override void LoadFromString(string savedString)
    {
        this.CurrentTotalStep = int.Parse(savedString);
    }

    public override string MapPicId
    {
        get
        {
            string picIdOverride = this.GetCurrentRace().picIdOverride;
            // Falls back to the group-wide picture when the current race sets no override.
            return !string.IsNullOrEmpty(picIdOverride) ? picIdOverride : base.MapPicId;
        }
    }

    public string MainBossMapPicId
    {
        get
        {
            // Reads the group's final race, so the picture stays the same whatever the current
            // step is.
            string picIdOverride = this.races[this.races.Length - 1].picIdOverride;
            return !string.IsNullOrEmpty(picIdOverride) ? picIdOverride : this.MapPicId;
        }
    }

    /// <summary>
    /// Leaves exactly one race to win.
    /// </summary>
    public void SetDebugAlmostWon() => this.CurrentTotalStep = this.MaxStep - 1;
}

[Serializable]
public class DailyRaceData : RaceData
{
    public int day;
    public int cooldownSeconds;
    public string carModelOverride = "Police_1";
    public string carNameOverride = string.Empty;
    public int criminalPicIndex;

    public override RaceVariant Variant => RaceVariant.Daily;

    /// <summary>
    /// Accepts every car, skipping the tier check in RaceData.
    /// </summary>
    public override bool IsCarValid(CarParams carParams) => true;
}

[Serializable]
public class DailyRaceGroup : RaceGroup<DailyRaceData>
{
    public DailyRaceGroup() => this.mapPosition = new Vector2(-200f, -50f);

    /// <summary>
    /// Ignores the races array and takes the race from the DailyManager singleton, which also owns
    /// the step and cooldown state.
    /// </summary>
    public override DailyRaceData GetCurrentRace()
    {
        return DailyManager.Instance.GetCurrentRace();
    }

    public int CurrentStep => DailyManager.Instance.CurrentRaceIndex;

    public int MaxStep => DailyManager.Instance.GetMaxStep();

    /// <summary>
    /// Both the group's unlock flag and the manager must allow racing.
    /// </summary>
    public override bool CanRace() => base.CanRace() && DailyManager.Instance.CanRace();

    public void RaceFinished(bool won) => DailyManager.Instance.RaceFinished(won);

    public override string DefaultNameId => "map_label_daily";

    public override string DefaultDescriptionId => "map_desc_daily";
}

public class DebugRaceData : RaceData
{
    public override RaceVariant Variant => RaceVariant.Debug;
}

[Serializable]
public class InfluenceRaceData : ProgressableRaceData
{
    public string defaultName = string.Empty;
    public string koName = string.Empty;
    public string jpName = string.Empty;

    public override RaceVariant Variant => RaceVariant.Influence;
}

[Serializable]
public class InfluenceRaceGroup : ProgressableRaceGroup<InfluenceRaceData>
{
    public InfluenceRaceGroup() => this.mapPosition = new Vector2(200f, -50f);

    /// <summary>
    /// Writes the name for the language into each opponent's name field. Opponent.Name then shows
    /// it in place of the random CurrentName, unless the localized string is empty.
    /// </summary>
    public void RefreshNames(string langId)
    {
        foreach (InfluenceRaceData race in this.races)
            race.opponent.name = langId == "ko" ? race.koName : (langId == "jp" ? race.jpName : race.defaultName);
    }

    public override string MapPicId
    {
        get
        {
            // Adds the "_end" suffix only when every race is done, that is, when CurrentStep
            // equals MaxStep.
            return this.CurrentStep == this.MaxStep ? base.MapPicId + "_end" : base.MapPicId;
        }
    }

    public override string DefaultNameId => "map_label_influence";

    public override string DefaultDescriptionId => "map_desc_influence";
}

[Serializable]
public class LimitedRaceData : RestrictionRaceData
{
    public string requiredCarId;

    public override RaceVariant Variant => RaceVariant.Limited;

    /// <summary>
    /// Valid only for the exact required car id. Tier rules are not checked.
    /// </summary>
    public override bool IsCarValid(CarParams carParams) => this.requiredCarId == carParams.id;
}

[Serializable]
public class LimitedRaceGroup : ProgressableRaceGroup<LimitedRaceData>
{
    public LimitedRaceGroup() => this.mapPosition = new Vector2(200f, -50f);

    public override string MapPicId
    {
        get
        {
            return base.MapPicId;
        }
    }

    public override string DefaultNameId => "map_label_limited";

    public override string DefaultDescriptionId => "map_desc_limited";
}

[Serializable]
public class MasterRaceData : ProgressableRaceData
{
    public override RaceVariant Variant => RaceVariant.Master;
}

[Serializable]
public class MasterRaceGroup : ProgressableRaceGroup<MasterRaceData>
{
    public MasterRaceGroup() => this.mapPosition = new Vector2(200f, -50f);

    public override string DefaultNameId => "map_label_master";

    public override string DefaultDescriptionId => "map_desc_master";
}

[Serializable]
public class ModifiedRaceData : RestrictionRaceData
{
}

[Serializable]
public class ModifiedRaceGroup : ProgressableRaceGroup<ModifiedRaceData>
{
    public ModifiedRaceGroup() => this.mapPosition = new Vector2(200f, -50f);

    public override string DefaultNameId => "map_label_restriction";

    public override string DefaultDescriptionId => "map_desc_restriction";
}

[Serializable]
public class Opponent
{
    public int rating;
    public CarParams carParams;
    public int baseEngineMultPercent = 100;
    public string name = string.Empty;
    public string MultiPlayerId { get; set; }
    public GameServicesUserProfile MpProfile { get; set; }
    public string MultiplayerAvatarUrl { get; set; }
    public CarColorPreset CurrentColor { get; set; }
    public string CurrentDecal { get; set; }
    public string CurrentName { get; set; }
    public bool UseReplay { get; set; }
    public CarInputFrame[] ReplayInputFrames { get; set; }

    /// <summary>
    /// A name set in data wins, and otherwise the randomly picked CurrentName is used.
    /// </summary>
    public string Name => string.IsNullOrEmpty(this.name) ? this.CurrentName : this.name;

    public void RefreshColor() => this.CurrentColor = this.carParams.GetColor();

    public void RefreshDecal() => this.CurrentDecal = this.carParams.GetDecalId();

    /// <summary>
    /// Draws from the language-specific lists in OpponentNames.
    /// </summary>
    public void RefreshName() => this.CurrentName = GameData.instance.opponentNames.GetRandom();

    /// <summary>
    /// Works on a clone so the stored carParams keep their data values. Refresh runs last, after
    /// the decal, base engine percent and power percent are set.
    /// </summary>
    public CarParams GetCarParams()
    {
        CarParams carParams = this.carParams.Clone();
        carParams.decalId = this.CurrentDecal;
        carParams.baseEngineMultPercent = this.baseEngineMultPercent;
        carParams.powerMultPercent = this.GetPowerMultiplierPercent(carParams);
        carParams.Refresh();
        return carParams;
    }

    public CarDescriptor GetCarDescriptor()
    {
        CarDescriptor carDescriptor = this.carParams.GetDescriptor();
        carDescriptor.decalId = this.CurrentDecal;
        return carDescriptor;
    }

    public CarEngineParams GetEngineParams()
    {
        // Passes the same power percent that GetCarParams applies, so both views of the opponent's
        // car agree.
        return this.carParams.GetEngineParams(this.GetPowerMultiplierPercent(), this.baseEngineMultPercent);
    }

    private int GetPowerMultiplierPercent()
    {
        return this.GetPowerMultiplierPercent(this.carParams);
    }

    /// <summary>
    /// Returns 100 when the opponent has no positive rating or is driven by a replay. Otherwise it
    /// asks GameUtils for a percent from the car's rating and the opponent's rating.
    /// </summary>
    private int GetPowerMultiplierPercent(CarParams carParams)
    {
        return this.rating > 0 && !this.UseReplay ? GameUtils.GetPowerMultiplierPercent(carParams.Rating, this.rating) : 100;
    }

    /// <summary>
    /// MemberwiseClone shares every reference member, such as the profile and replay frames. Only
    /// carParams is replaced with its own clone, and only when it is not null.
    /// </summary>
    public Opponent Clone()
    {
        Opponent opponent = this.MemberwiseClone() as Opponent;
        if (opponent.carParams != null)
            opponent.carParams = opponent.carParams.Clone();
        return opponent;
    }

    public override string ToString()
    {
        return string.Format("[Opponent: rating={0}, carParams={1}, baseEngineMultiplier={2}, currentColor={3}, currentDecal={4}, currentName={5}]", this.rating, this.carParams, this.baseEngineMultPercent, this.CurrentColor, this.CurrentDecal, this.CurrentName);
    }
}

[Serializable]
public class OpponentData
{
    public int rating;
    public CarDescriptor carDesc;
    public int baseEngineMultPercent = 100;
    public string name = string.Empty;
}

public class ProgressableRaceData : RaceData
{
    /// <summary>
    /// Position taken from data. ProgressableRaceGroup.Setup divides it by the race count to fill
    /// Progress.
    /// </summary>
    public int step;

    public float Progress { get; set; }
}

public class ProgressableRaceGroup<T> : RaceGroup<T> where T : ProgressableRaceData, new()
{
    public ProgressableRaceGroup() => this.mapPosition = new Vector2(200f, -50f);

    public int CurrentStep { get; set; }

    public int MaxStep => this.races.Length;

    /// <summary>
    /// Fraction of the group completed, so three of four races gives 0.75.
    /// </summary>
    public float Progress => (float) this.CurrentStep / (float) this.MaxStep;

    public override void Setup(int tier)
    {
        base.Setup(tier);
        // Uses each race's own step field, not its array index. With step 2 in a group of four,
        // Progress is 0.5.
        foreach (ProgressableRaceData race in this.races)
            race.Progress = (float) race.step / (float) this.MaxStep;
    }

    public override T GetCurrentRace()
    {
        // Clamps to the last race once the group is complete, in the same way as BossRaceGroup.
        return this.CurrentStep >= this.MaxStep ? this.races[Mathf.Min(this.CurrentStep, this.MaxStep - 1)] : this.races[this.CurrentStep];
    }

    public bool Advance()
    {
        if (this.CurrentStep >= this.MaxStep)
            return false;
        ++this.CurrentStep;
        return true;
    }

    public bool IsCompleted()
    {
        return this.CurrentStep >= this.MaxStep;
    }

    public override string DefaultNameId => "map_label_influence";

    public override string DefaultDescriptionId => "map_desc_influence";

    /// <summary>
    /// Needs more than one race, an unlocked group and at least one race still to win.
    /// </summary>
    public override bool CanRace()
    {
        return this.MaxStep > 1 && this.IsUnlocked && !this.IsCompleted();
    }

    public override string GetSaveString()
    {
        return this.CurrentStep.ToString();
    }

    public override void LoadFromString(string savedString)
    {
        // int.Parse throws FormatException when the saved text is not an integer.
        this.CurrentStep = int.Parse(savedString);
    }

    public void SetDebugAlmostWon()
    {
        this.CurrentStep = this.MaxStep - 1;
    }

    private string GetTag()
    {
        return "[ProgressableRaceGroup/" + this.Variant.ToString() + "] ";
    }
}

[Serializable]
public class RaceData
{
    public Opponent opponent = new Opponent();
    public RaceDistance distance;
    public Reward winReward;
    public Reward loseReward;
    public string nameId = string.Empty;
    public string descriptionId = string.Empty;
    public int fuelCost = 1;
    public int mapTierOverride = -1;
    private string defaultNameId;
    private string defaultDescId;
    public string allowedTiers;
    public int idealStartCashBonus;
    public int idealShiftCashBonus;
    public int targetTime;

    /// <summary>
    /// Reads as 0 when no opponent is set.
    /// </summary>
    public virtual int DifficultyRating => this.opponent != null ? this.opponent.rating : 0;

    public int Tier { get; set; }

    /// <summary>
    /// Falls back to the group default that RaceGroup.Setup stores, and that default stays null
    /// until Setup runs.
    /// </summary>
    public string NameId => string.IsNullOrEmpty(this.nameId) ? this.defaultNameId : this.nameId;

    public string DescriptionId => string.IsNullOrEmpty(this.descriptionId) ? this.defaultDescId : this.descriptionId;

    /// <summary>
    /// An empty or null allowedTiers allows every tier. Otherwise the tier text is looked up inside
    /// that string.
    /// </summary>
    public bool IsTierAllowed(string tier)
    {
        return string.IsNullOrEmpty(this.allowedTiers) || this.allowedTiers.Contains(tier);
    }

    public virtual bool IsCarValid(CarParams carParams)
    {
        return this.IsTierAllowed(CarManager.Instance.GetCar(carParams.id).tier.ToString());
    }

    /// <summary>
    /// Returns 5 when no tiers are listed. Otherwise it parses the ';'-separated list and keeps the
    /// largest value, so "2;4;3" gives 4.
    /// </summary>
    public virtual int GetHighestAllowedCarTier()
    {
        if (string.IsNullOrEmpty(this.allowedTiers))
            return 5;
        int[] tiers = Helper.ParseStringToIntArray(this.allowedTiers, ';');
        int allowedCarTier = tiers[0];
        for (int index = 0; index < tiers.Length; ++index)
        {
            if (tiers[index] > allowedCarTier)
                allowedCarTier = tiers[index];
        }
        return allowedCarTier;
    }

    public virtual Opponent GetOpponent() => this.opponent;

    public void SetDefaultStrings(string nameId, string descId)
    {
        this.defaultNameId = nameId;
        this.defaultDescId = descId;
    }

    public virtual RaceVariant Variant => RaceVariant.Influence;

    /// <summary>
    /// The copy gets its own Opponent, so changes to its opponent do not reach this race.
    /// </summary>
    public RaceData Clone()
    {
        RaceData raceData = this.MemberwiseClone() as RaceData;
        raceData.opponent = raceData.opponent.Clone();
        return raceData;
    }

    /// <summary>
    /// T must match this object's runtime type or one of its bases. Otherwise the cast gives null
    /// and the next line throws.
    /// </summary>
    public T Clone<T>() where T : RaceData
    {
        T clone = this.MemberwiseClone() as T;
        if (clone.opponent != null)
            clone.opponent = clone.opponent.Clone();
        return clone;
    }

    public override string ToString()
    {
        return string.Format("[RaceData: distance={0}, Tier={1}, Variant={2}]", this.distance, this.Tier, this.Variant);
    }
}

[Serializable]
public class RaceGroup<T> where T : RaceData, new()
{
    public string mapPicId;
    public Vector2 mapPosition;
    /// <summary>
    /// Starts with one default race, so GetCurrentRace has an entry before any data is loaded.
    /// </summary>
    public T[] races = new T[1]{ new T() };
    public float mapScale = 1f;
    private bool isUnlocked = true;

    public virtual string MapPicId => this.mapPicId;

    /// <summary>
    /// Takes the variant from the first race, and falls back to Influence for an empty array.
    /// </summary>
    public RaceVariant Variant => this.races.Length > 0 ? this.races[0].Variant : RaceVariant.Influence;

    public bool IsUnlocked
    {
        get => this.isUnlocked;
        set => this.isUnlocked = value;
    }

    public int Tier { get; private set; }

    public virtual string DefaultNameId => "map_label_default";

    public virtual string DefaultDescriptionId => "map_description_default";

    public string MapNameId => this.DefaultNameId + "_maponly";

    public virtual T GetCurrentRace() => this.races[0];

    public virtual string GetCurrentNameId() => GetCurrentRace().NameId;

    /// <summary>
    /// Subclasses call this first, then derive their own data from the races. Until it runs, races
    /// carry no tier and no default name or description ids.
    /// </summary>
    public virtual void Setup(int tier)
    {
        this.Tier = tier;
        foreach (T race in this.races)
        {
            race.Tier = tier;
            race.SetDefaultStrings(this.DefaultNameId, this.DefaultDescriptionId);
        }
    }

    public virtual bool CanRace() => this.IsUnlocked;

    /// <summary>
    /// The base group keeps no progress, so it saves an empty string and ignores whatever is
    /// loaded.
    /// </summary>
    public virtual string GetSaveString() => string.Empty;

    public virtual void LoadFromString(string savedString)
    {
    }
}
