/*
 * Holds one tier's progress across seven race groups, plus layout values for the mechanic and
 * versus screens. Setup configures every group for a tier. RaceFinished advances the matching
 * group on a win and reports completions to AchievementManager and RaceManager. GetSaveString and
 * Load turn the groups into colon-separated segments by position, so both must keep the same group
 * order.
 */
using UnityEngine;
using System;

[Serializable]
public class RaceTier
{
    /// <summary>
    /// Defaults to 1; RaceFinished passes it to achievement calls and uses Tier + 1 to unlock the
    /// next tier.
    /// </summary>
    [SerializeField] int tier = 1;

    /// <summary>
    /// Private and unmarked, so Unity serialization skips it; it starts true and changes only
    /// through the property or the lock methods.
    /// </summary>
    bool mechanicUnlocked = true;
    /// <summary>
    /// A colon inside a group's own save string would shift every later segment when Load splits.
    /// </summary>
    const char SaveSeparator = ':';

    public int Tier
    {
        get { return this.tier; }
        set { this.tier = value; }
    }

    public bool MechanicUnlocked
    {
        get { return this.mechanicUnlocked; }
        set { this.mechanicUnlocked = value; }
    }

    public InfluenceRaceGroup influenceRaceGroup = new InfluenceRaceGroup();
    public ZoneRaceGroup zoneRaceGroup = new ZoneRaceGroup();
    public BossRaceGroup bossRaceGroup = new BossRaceGroup();
    public DailyRaceGroup dailyRaceGroup = new DailyRaceGroup();
    public ModifiedRaceGroup modifiedGroup = new ModifiedRaceGroup();
    public LimitedRaceGroup limitedRaceGroup = new LimitedRaceGroup();
    public MasterRaceGroup masterRaceGroup = new MasterRaceGroup();

    public Vector2 mechanicPosition = new Vector2(-200, 100);
    public float mechanicScale = 1f;
    public Vector2 versusPosition;
    public float versusScale;

    #region Race methods

    /// <summary>
    /// The parameter goes to all seven groups but does not update the Tier field.
    /// </summary>
    public void Setup(int tier)
    {
        this.influenceRaceGroup.Setup(tier);
        this.zoneRaceGroup.Setup(tier);
        this.bossRaceGroup.Setup(tier);
        this.dailyRaceGroup.Setup(tier);
        this.modifiedGroup.Setup(tier);
        this.limitedRaceGroup.Setup(tier);
        this.masterRaceGroup.Setup(tier);
    }

    /// <summary>
    /// Only a win advances a group, except Daily, which gets the result either way. Zone and Debug
    /// change nothing, and unlisted variants such as Brand or Tutorial throw.
    /// </summary>
    public void RaceFinished(RaceVariant variant, bool hasWon)
    {
        switch (variant)
        {
            case RaceVariant.Influence:
                if (hasWon)
                {
                    this.influenceRaceGroup.Advance();
                    if (this.influenceRaceGroup.IsCompleted())
                    {
                        AchievementManager.Instance.InfluenceRaceCompleted(Tier);
                    }
                }
                break;
            case RaceVariant.Zone:
                break;
            case RaceVariant.Boss:
                if (hasWon)
                {
                    this.bossRaceGroup.Advance();
                    if (this.bossRaceGroup.IsCompleted())
                    {
                        // Finishing the boss group unlocks the following tier, e.g. completing
                        // tier 2's boss races calls UnlockTier(3).
                        RaceManager.Instance.UnlockTier(Tier + 1);
                        AchievementManager.Instance.BossBattleCompleted(Tier);
                    }
                }
                break;
            case RaceVariant.Daily:
                this.dailyRaceGroup.RaceFinished(hasWon);
                break;
            case RaceVariant.Modified:
                if (hasWon)
                {
                    this.modifiedGroup.Advance();

                    if (this.modifiedGroup.IsCompleted())
                    {
                        AchievementManager.Instance.AllModifiedRacesWon();
                    }
                }
                break;
            case RaceVariant.Limited:
                if (hasWon)
                {
                    this.limitedRaceGroup.Advance();
                }
                break;
            case RaceVariant.Master:
                if (hasWon)
                {
                    this.masterRaceGroup.Advance();
                }
                break;
            case RaceVariant.Debug:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Zone, daily and master groups do not count here, and the achievement call repeats on
        // every later win while all four groups stay completed.
        if (hasWon)
        {
            bool tierCompleted = influenceRaceGroup.IsCompleted() &&
                                 modifiedGroup.IsCompleted() &&
                                 limitedRaceGroup.IsCompleted() &&
                                 bossRaceGroup.IsCompleted();
            if (tierCompleted)
            {
                AchievementManager.Instance.AllRacesCompleted(Tier);
            }
        }
            
    }

    #endregion

    /// <summary>
    /// Position counts down from the group size: with MaxStep 5 and CurrentStep 2 the result is 4.
    /// Boss uses CurrentTotalStep; Zone, Brand, Tutorial and others return 1.
    /// </summary>
    public int GetPositionInRace(RaceVariant variant)
    {
        switch (variant)
        {
            case RaceVariant.Influence:
                return influenceRaceGroup.MaxStep - influenceRaceGroup.CurrentStep + 1;
            case RaceVariant.Zone:
                return 1;
            case RaceVariant.Boss:
                return bossRaceGroup.MaxStep - bossRaceGroup.CurrentTotalStep + 1;
            case RaceVariant.Daily:
                return dailyRaceGroup.MaxStep - dailyRaceGroup.CurrentStep + 1;
            case RaceVariant.Modified:
                return modifiedGroup.MaxStep - modifiedGroup.CurrentStep + 1;
            case RaceVariant.Limited:
                return limitedRaceGroup.MaxStep - limitedRaceGroup.CurrentStep + 1;
            case RaceVariant.Brand:
                return 1;
            case RaceVariant.Master:
                return masterRaceGroup.MaxStep - masterRaceGroup.CurrentStep + 1;
            case RaceVariant.Tutorial:
                return 1;
            default:
                return 1;
        }
    }

    #region Lock

    /// <summary>
    /// The master group's IsUnlocked is left unchanged here and in UnlockAllRaces.
    /// </summary>
    public void LockAllRaces()
    {
        this.influenceRaceGroup.IsUnlocked = false;
        this.zoneRaceGroup.IsUnlocked = false;
        this.bossRaceGroup.IsUnlocked = false;
        this.dailyRaceGroup.IsUnlocked = false;
        this.modifiedGroup.IsUnlocked = false;
        this.limitedRaceGroup.IsUnlocked = false;
        MechanicUnlocked = false;
    }

    /// <summary>
    /// Only the six listed variants have an effect; others fall through silently and
    /// MechanicUnlocked stays as is.
    /// </summary>
    public void UnlockRace(RaceVariant variant)
    {
        switch (variant)
        {
            case RaceVariant.Influence:
                this.influenceRaceGroup.IsUnlocked = true;
                break;
            case RaceVariant.Zone:
                this.zoneRaceGroup.IsUnlocked = true;
                break;
            case RaceVariant.Boss:
                this.bossRaceGroup.IsUnlocked = true;
                break;
            case RaceVariant.Daily:
                this.dailyRaceGroup.IsUnlocked = true;
                break;
            case RaceVariant.Modified:
                this.modifiedGroup.IsUnlocked = true;
                break;
            case RaceVariant.Limited:
                this.limitedRaceGroup.IsUnlocked = true;
                break;
        }
    }

    public void UnlockAllRaces()
    {
        this.influenceRaceGroup.IsUnlocked = true;
        this.zoneRaceGroup.IsUnlocked = true;
        this.bossRaceGroup.IsUnlocked = true;
        this.dailyRaceGroup.IsUnlocked = true;
        this.modifiedGroup.IsUnlocked = true;
        this.limitedRaceGroup.IsUnlocked = true;
        MechanicUnlocked = true;
    }

    #endregion

    /// <summary>
    /// Daily progress is not written; the six segments must stay in the order Load reads them.
    /// </summary>
    public string GetSaveString()
    {
        return influenceRaceGroup.GetSaveString() + SaveSeparator +
               zoneRaceGroup.GetSaveString() + SaveSeparator +
               bossRaceGroup.GetSaveString() + SaveSeparator +
               modifiedGroup.GetSaveString() + SaveSeparator +
               limitedRaceGroup.GetSaveString() + SaveSeparator +
               masterRaceGroup.GetSaveString();
    }

    /// <summary>
    /// Fewer than three segments throws IndexOutOfRangeException; a string like "a:b:c" loads
    /// influence, zone and boss and leaves the other groups as they were.
    /// </summary>
    public void Load(string saveString)
    {
        string[] groups = saveString.Split(SaveSeparator);
        influenceRaceGroup.LoadFromString(groups[0]);
        zoneRaceGroup.LoadFromString(groups[1]);
        bossRaceGroup.LoadFromString(groups[2]);
        if (groups.Length > 3)
        {
            modifiedGroup.LoadFromString(groups[3]);
        }
        if (groups.Length > 4)
        {
            limitedRaceGroup.LoadFromString(groups[4]);
        }
        if (groups.Length > 5)
        {
            masterRaceGroup.LoadFromString(groups[5]);
        }
    }
}
