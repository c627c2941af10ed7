/*
 * Holds the state of one player-owned car: upgrade status per type, colors, decals, part groups,
 * best times and a delivery timer for the car itself. Static Load reads the stored string.
 * LoadFromString chooses the legacy parser or JSON from the first character, then copies the
 * CarSave into fields and into the CarUpgradeStatus objects that Init created. Most mutators set
 * hasChanges and call Save. Save writes the version-prefixed JSON from GetSaveString only when
 * there are changes or when forced. Static car data comes lazily from CarManager through Data. The
 * simulated quarter time stays cached until a used upgrade level changes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using UnityEngine;
using Extensions.Printables;


public class PlayerCar
{

    /// <summary>
    /// One pending upgrade delivery that AddPendingDeliveriesTo lists. time is the number of
    /// seconds left at the moment of listing.
    /// </summary>
    [Serializable]
    public class DeliveryGroup 
    {
        public string id;
        public UpgradeType type;
        public int time;

        public DeliveryGroup(string id, UpgradeType type, int time)
        {
            this.id = id;
            this.type = type;
            this.time = time;
        }

        public DeliveryGroup() { }

        public string GetNotifId()
        {
            // Joins the car id and the enum name, for example "upgnotif 01 " followed by the type.
            return "upgnotif " + id + " " + type;
        }

        public override string ToString()
        {
            return string.Format("[DeliveryGroup: id={0}, type={1}, time={2}]", id, type, time);
        }
    }

    const char SaveSeparator = ';';
    const char UpgradeSaveSeparator = ',';
    const string BasePrefsKey = "PC_";
    /// <summary>
    /// Written as the first character of every saved string. LoadFromString reads a leading 1 as
    /// legacy and any other digit as JSON.
    /// </summary>
    const int SaveVersion = 2;

    public string carId = "01";
    public int currentDecalColorId;
    public int currentColorId;
    public Dictionary<UpgradeType, CarUpgradeStatus> upgradeStatuses;
    public int decalPromptCounter = 1;
    public BestTimePair bestTime = new BestTimePair();
    public List<string> ownedDecals = new List<string>();
    public List<string> ownedPartGroups = new List<string>();

    /// <summary>
    /// Null when the car's own delivery was never started or has been marked delivered. Otherwise
    /// it holds the absolute time the delivery ends.
    /// </summary>
    DateTime? deliveryDate;
    public bool hasChanges = false;
    string currentDecalId;
    string currentPartGroupId;
    CarData data;

    public bool isNew;
    /// <summary>
    /// Null means the quarter time must be simulated again. ResetSimdQuarterTime sets it to null
    /// after used upgrades change.
    /// </summary>
    public int? simdQuarterTime;

    #region Constructors

    public PlayerCar()
    {
        Init();
    }

    /// <summary>
    /// Init must run first, so that upgradeStatuses exists when the loaded upgrades are applied to
    /// it.
    /// </summary>
    public PlayerCar(string savedCarData)
    {
        Init();
        LoadFromString(savedCarData);
    }

    public PlayerCar(string savedCarData, string id)
    {
        Init();
        LoadFromString(savedCarData, id);
    }

    public int DeliverySeconds
    {
        get
        {
            // Seconds from DateTimeStore.Now to deliveryDate, or 0 when no date is set.
            return deliveryDate.HasValue ? DateTimeUtils.GetSecondsBetweenDates(DateTimeStore.Now, deliveryDate.Value) : 0;
        }

        private set
        {
            // 0 clears the date, which makes WasDeliveryStarted false again.
            deliveryDate = (value != 0) ? (DateTime?)DateTimeStore.Now.AddSeconds(value) : null;
        }
    }

    /// <summary>
    /// Stays true after the timer runs out, until MarkDelivered clears the date.
    /// </summary>
    public bool WasDeliveryStarted
    {
        get { return deliveryDate != null; }
    }

    public bool IsBeingDelivered
    {
        get { return DeliverySeconds > 0; }
    }

    public CarData Data
    {
        get
        {
            // The lookup runs once and is then cached. It uses whatever carId holds at the first
            // access.
            if (data == null)
            {
                this.data = CarManager.Instance.GetCar(carId);
            }
            return this.data;
        }
    }

    #endregion

    #region UPGRADES

    public void Init()
    {
        SetupUpgrades();
    }

    private void SetupUpgrades()
    {
        // Creates one status for every UpgradeType value, so indexing by any type always finds an
        // entry.
        upgradeStatuses = new Dictionary<UpgradeType, CarUpgradeStatus>();
        foreach (UpgradeType type in Enum.GetValues(typeof(UpgradeType)))
        {
            upgradeStatuses.Add(type, new CarUpgradeStatus());
        }
    }

    public int GetRating()
    {
        return Data.GetUpgradedRating(GetUsedUpgrades(), GetUsedSubParts());
    }

    public int GetRating( UpgradeType overrideUpgradeType, int overrideLevel )
    {
        UpgradeVals upgradeVals = GetUsedUpgrades();
        // GetUsedUpgrades builds a new UpgradeVals, so the override never touches the stored
        // statuses.
        upgradeVals[overrideUpgradeType] = overrideLevel;
        return Data.GetUpgradedRating(upgradeVals, GetUsedSubParts());
    }

    public int GetMaxAvailableUpgradeStage(UpgradeType upgradeType)
    {
        CarUpgradeStatus status = upgradeStatuses[upgradeType];
        int stage = status.UnlockedLevel;
        // With no delivery running, the next stage can be bought, capped at 5. Unlocked 2 with no
        // delivery gives 3; unlocked 2 while delivering gives 2.
        if (status.DeliverySeconds == 0)
        {
            stage = Mathf.Clamp(stage + 1, 0, 5);
        }
        return stage;
    }

    public int GetUsedUpgradeStage(UpgradeType upgradeType)
    {
        return upgradeStatuses[upgradeType].UsedLevel;
    }

    public int GetMaxOwnedStage(UpgradeType upgradeType, bool withDelivered = true)
    {
        if( withDelivered )
            return upgradeStatuses[upgradeType].UnlockedLevel;
        else
        {
            var statusOfUpgradeType = upgradeStatuses[ upgradeType ];

            int stage = statusOfUpgradeType.UnlockedLevel;
            // Leaves out a level still in transit. Unlocked 3 while delivering gives 2.
            if( statusOfUpgradeType.DeliverySeconds != 0 )
            {
                stage = Mathf.Clamp( stage - 1, 0, 5 );
            }
            return stage;
        }
    }

    /// <summary>
    /// Indexes the group's upgrades array by level, so it needs an entry at newLevel. If that
    /// upgrade has a delivery delay, only the timer grows and the used level stays as it was.
    /// Otherwise the level is fitted at once and the cached sim time is dropped. Level 5 is
    /// reported to AchievementManager.
    /// </summary>
    public void SetOwnedUpgradeStage(UpgradeType upgradeType, int newLevel, bool forceNoDelivery = false)
    {
        upgradeStatuses[upgradeType].UnlockedLevel = newLevel;
        var upgradeGroup = Data.upgradeGroups[upgradeType];
        var upgradeData = upgradeGroup.upgrades[newLevel];
        if (upgradeData.HasDelivery() && !forceNoDelivery)
        {
            upgradeStatuses[upgradeType].SetDelivery(upgradeData.deliveryDelay);
        }
        else
        {
            upgradeStatuses[upgradeType].UsedLevel = newLevel;
            ResetSimdQuarterTime();
        }

        if (newLevel == 5)
        {
            AchievementManager.Instance.MaxLevelUpgradeBought(upgradeType);
        }

        // Setting hasChanges before Save makes Save actually write.
        hasChanges = true;
        Save();
    }

    public void SetAllUpgrades(int level)
    {
        foreach (var status in upgradeStatuses)
        {
            // Unlocks and fits every type at once. Because the two levels end up equal, the
            // UsedLevel setter clears each isNew.
            status.Value.UnlockedLevel = level;
            status.Value.UsedLevel = level;
        }
        ResetSimdQuarterTime();
        hasChanges = true;
        Save();
    }

    public void SetAllUpgrades(UpgradeVals upgradeVals)
    {
        foreach (var status in upgradeStatuses)
        {
            // Changes only the fitted levels. The unlocked levels stay as they were.
            status.Value.UsedLevel = upgradeVals[status.Key];
        }
        ResetSimdQuarterTime();
        hasChanges = true;
        Save();
    }

    public void SetUsedUpgradeStage(UpgradeType upgradeType, int newLevel)
    {
        upgradeStatuses[upgradeType].UsedLevel = newLevel;
        ResetSimdQuarterTime();
        hasChanges = true;
        Save();
    }

    public void SetUsedUpgradeStageToOwned(UpgradeType upgradeType)
    {
        upgradeStatuses[upgradeType].UsedLevel = upgradeStatuses[upgradeType].UnlockedLevel;
        ResetSimdQuarterTime();
        hasChanges = true;
        Save();
    }

    public void StartDelivery()
    {
        // This does not call Save. The date is written at the next Save that sees hasChanges.
        DeliverySeconds = Data.deliveryTime;
        hasChanges = true;
    }

    /// <summary>
    /// Clears the car's timer. With skipUsed false, the car is also flagged as new.
    /// </summary>
    public void MarkDelivered(bool skipUsed)
    {
        DeliverySeconds = 0;
        if (!skipUsed)
        {
            isNew = true;
        }
        hasChanges = true;
        Save();
    }

    public bool IsUpgradeBeingDelivered( UpgradeType upgradeType, int level = 0 )
    {
        // Checks only the timer of that type. The level argument does not change the result.
        return upgradeStatuses[ upgradeType ].DeliverySeconds > 0;
    }

    public int UpgradeDeliverySeconds( UpgradeType upgradeType, int level = 0 )
    {
        return upgradeStatuses[ upgradeType ].DeliverySeconds;
    }

    public void SkipUpgradeDelivery(UpgradeType upgradeType)
    {
        // Sets the end date to now, so IsBeingDelivered becomes false. isNew is left as it is.
        upgradeStatuses[upgradeType].DeliverySeconds = 0;
        hasChanges = true;
        Save();
    }
    #endregion

    public bool CanAffordAnyUpgrade()
    {
        var carData = Data;
        bool canAnyUpgrade = false;
        foreach (var upgradeGroupKV in carData.upgradeGroups)
        {
            var status = upgradeStatuses[upgradeGroupKV.Key];
            // Checks only types below 5 that have no delivery running. It stops at the first next
            // level whose cash or premium price the player can pay.
            if (status.UnlockedLevel < 5 && !status.IsBeingDelivered)
            {
                var nextPrice = carData.GetUpgrade(upgradeGroupKV.Key, status.UnlockedLevel + 1).price;
                if (PlayerData.CanSpendCurrency(CurrencyType.Cash, nextPrice.Cash) || PlayerData.CanSpendCurrency(CurrencyType.Premium, nextPrice.PremiumCurrency))
                {
                    canAnyUpgrade = true;
                    break;
                }
            }
        }

        return canAnyUpgrade;
    }

    public bool IsUpgradedToMax()
    {
        bool isMax = true;
        // Every UpgradeType must be unlocked at 5. A single type below 5 gives false.
        foreach (var upgradeStatus in upgradeStatuses)
        {
            var stage = upgradeStatus.Value.UnlockedLevel;
            if (stage != 5)
                isMax = false;
        }
        return isMax;
    }

    public CarParams GetParams(bool withSubParts = true)
    {
        CarParams carParams = new CarParams();
        carParams.SetColorId(currentColorId);
        carParams.id = carId;
        carParams.decalId = currentDecalId;
        carParams.decalColorId = currentDecalColorId;
        carParams.upgradeLevels = GetUsedUpgrades();
        if (withSubParts)
        {
            carParams.subPartGroup = GetUsedSubParts();
        }
        carParams.partGroupId = currentPartGroupId;
        // The car counts as boosted while PlayerData.MechanicRaces is above 0.
        carParams.isBoosted = (int)PlayerData.MechanicRaces > 0;

        return carParams;
    }

    public StatGroup GetCurrentStats()
    {
        return this.Data.GetUpgradedStats(GetUsedUpgrades(), GetUsedSubParts());
    }

    public EngineProfile GetCurrentEngineProfile()
    {
        return Data.GetEngineProfile(this.GetUsedUpgradeStage(UpgradeType.Engine));
    }

    public UpgradeVals GetUsedUpgrades()
    {
        UpgradeVals upgrades = new UpgradeVals();
        foreach (var upgradeKV in upgradeStatuses)
        {
            upgrades[upgradeKV.Key] = upgradeKV.Value.UsedLevel;
        }
        return upgrades;
    }

    public void SetSubPartRarity(UpgradeType upgradeType, int slot, SubPartRarity rarity)
    {
        upgradeStatuses[upgradeType].SetSubPartRarity(slot, rarity);
        hasChanges = true;
        Save();
    }

    public SubPartRarity GetSubPartRarity(UpgradeType upgradeType, int slot)
    {
        return upgradeStatuses[upgradeType].GetSubPartRarity(slot);
    }

    public SubPartGroup GetUsedSubParts()
    {
        SubPartGroup subPartGroup = new SubPartGroup();
        foreach ( var upgradeKV in upgradeStatuses )
        {
            var subParts = upgradeKV.Value.subParts;
            // Copies every slot, including entries that are None, using the array index as the
            // slot number.
            for(int i=0; i<subParts.Length; i++)
            {
                subPartGroup.SetPartRarity( upgradeKV.Key, i, subParts[i] );
            }
        }
        return subPartGroup;
    }

    public int GetSubPartsCountForRarities(params SubPartRarity[] rarities)
    {
        int count = 0;
        foreach (var upgradeKV in upgradeStatuses)
        {
            foreach (SubPartRarity rarity in upgradeKV.Value.subParts)
            {
                // Counts each slot whose rarity appears in rarities. Passing no rarities gives 0.
                if (Array.IndexOf(rarities, rarity) >= 0)
                {
                    count++;
                }
            }
        }
        return count;
    }

    public bool HasAnyNewUpgrades()
    {
        bool hasNew = false;
        foreach (var upgradeKV in upgradeStatuses)
        {
            if (upgradeKV.Value.isNew)
            {
                hasNew = true;
            }
        }
        return hasNew;
    }

    /// <summary>
    /// Returns the last new type in dictionary enumeration order, or null when no type is new.
    /// </summary>
    public UpgradeType? GetNewUpgrade()
    {
        UpgradeType? newUpgrade = null;
        foreach (var upgradeKV in upgradeStatuses)
        {
            if (upgradeKV.Value.isNew)
            {
                newUpgrade = upgradeKV.Key;
            }
        }
        return newUpgrade;
    }

    public void FitNewUpgrades()
    {
        foreach (var upgradeKV in upgradeStatuses)
        {
            if (upgradeKV.Value.isNew)
            {
                // Making used equal to unlocked clears isNew through the UsedLevel setter. Save
                // then writes only if something changed here or was already pending.
                upgradeKV.Value.UsedLevel = upgradeKV.Value.UnlockedLevel;
                hasChanges = true;
            }
        }
        ResetSimdQuarterTime();
        Save();
    }

    /// <summary>
    /// Adds to the caller's list. Each entry records the seconds left at this moment.
    /// </summary>
    public void AddPendingDeliveriesTo(List<DeliveryGroup> pendingDeliveries)
    {
        foreach (var upgradeStatus in upgradeStatuses)
        {
            if (upgradeStatus.Value.IsBeingDelivered)
            {
                pendingDeliveries.Add(
                    new DeliveryGroup(carId, upgradeStatus.Key, upgradeStatus.Value.DeliverySeconds)
                );
            }
        }
    }

    #region DECALS

    public string GetCurrentDecalId()
    {
        return currentDecalId;
    }

    public string[] GetOwnedDecals()
    {
        return ownedDecals.ToArray();
    }

    public int GetOwnedDecalCount()
    {
        return ownedDecals.Count;
    }

    public CarDecalData GetDefaultDecal()
    {
        return Data.decals[0];
    }

    public void UnlockDecal(string id)
    {
        // Duplicates are ignored, and the forced save runs only when a decal is actually added.
        if (!ownedDecals.Contains(id))
        {
            ownedDecals.Add(id);
            Save(true);
        }
    }

    public void SetCurrentDecal(string id)
    {
        // Only an owned decal or the default first decal is accepted. Any other id leaves the
        // current decal unchanged. The forced save runs either way.
        if (ownedDecals.Contains(id) || Data.decals[0].decalId == id)
        {
            currentDecalId = id;
        }
        Save(true);
    }

    public void SetCurrentDecalToDefault()
    {
        SetCurrentDecal(Data.decals[0].decalId);
    }

    public bool IsDecalOwned(string id)
    {
        return ownedDecals.Contains(id) || Data.decals[0].decalId == id;
    }

    public void SetColorId(int id)
    {
        currentColorId = id;
        Save(true);
    }

    public void SetDecalColorId(int id)
    {
        currentDecalColorId = id;
        Save(true);
    }

    public CarColorPreset GetColor()
    {
        return CarManager.Instance.GetColor(currentColorId);
    }

    public bool NeedsCustomization()
    {
        // True when the player owns no decals and the car offers more than its default one.
        return GetOwnedDecalCount() == 0 && Data.decals.Length > 1;
    }

    #endregion

    #region PART GROUPS

    public string GetDefaultPartGroupId()
    {
        return Data.GetDefaultPartGroupId();
    }

    public string GetCurrentPartGroupId()
    {
        return currentPartGroupId;
    }

    public bool IsPartGroupOwned(string id)
    {
        // The default part group always counts as owned.
        return ownedPartGroups.Contains(id) || id == GetDefaultPartGroupId();
    }

    public void UnlockPartGroup(string id)
    {
        ownedPartGroups.Add(id);
        Save(true);
    }

    public void SetCurrentPartGroup(string id)
    {
        currentPartGroupId = id;
        Save(true);
    }

    public void SetCurrentPartGroupToDefault()
    {
        // Does nothing for a car that has no part groups.
        if (Data.HasPartGroups())
        {
            SetCurrentPartGroup(GetDefaultPartGroupId());
        }
    }

    #endregion

    #region SIMD

    public static string GetTag()
    {
        return "[PlayerCar] ";
    }

    public static string GetTag(string index)
    {
        return "[PlayerCar (" + index + ")] ";
    }

    public int GetSimdQuarterTime()
    {
        // Simulates with sub-parts included, then caches the result until ResetSimdQuarterTime
        // clears it.
        if (simdQuarterTime == null)
        {
            simdQuarterTime = GetParams().GetSimTime();
        }
        return simdQuarterTime.Value;
    }

    private void ResetSimdQuarterTime()
    {
        simdQuarterTime = null;
    }
    #endregion

    #region BESTTIME

    public bool TrySettingBestTime(RaceDistance distance, int time)
    {
        // Writes the save only when the time beats the stored best.
        bool newBest = bestTime.TrySetBest(distance, time);
        if (newBest)
        {
            Save(true);
        }
        return newBest;
    }

    #endregion

    #region PREFS
    public static PlayerCar Load(string id)
    {
        // Reads the string stored under "PC_" + id. The id is passed along so that a car without a
        // save still gets its id.
        return new PlayerCar(SaveManager.Instance.GetString(GetPrefsKey(id)), id);
    }
    
    private void LoadFromString(string savedCarData, string id = "")
    {
        CarSave save = null;
        if (!string.IsNullOrEmpty(savedCarData))
        {
            // Only the first character is parsed as the version. A 1 sends the whole string to the
            // legacy parser, because the legacy field 0 holds the version. Any other digit drops
            // that character and parses the rest as JSON, so "2{...}" becomes "{...}". A non-digit
            // first character leaves save null.
            int? saveVersion = Helper.ParseNullableInt(savedCarData[0]);
            if (saveVersion != null)
            {
                if (saveVersion == 1)
                {
                    save = LegacySaveParser.ParseCarSave(savedCarData);
                }
                else
                {
                    save = CarSave.FromJson(savedCarData.Substring(1));
                }
            }
        }

        if (save != null)
        {
            this.carId = save.id;
            this.currentColorId = save.currentColor;
            this.currentDecalId = save.currentDecal;
            this.currentDecalColorId = save.currentDecalColor;

            this.currentPartGroupId = save.currentPartGroup;

            // The lists are taken over from the save object, not copied.
            this.ownedDecals = save.ownedDecals;
            this.ownedPartGroups = save.ownedPartGroups;

            foreach (var upgrade in save.upgrades)
            {
                CarUpgradeStatus status;
                // Upgrade types that the dictionary does not hold are skipped.
                if (this.upgradeStatuses.TryGetValue(upgrade.type, out status))
                {
                    status.Load(upgrade);
                }
            }

            this.deliveryDate = save.deliveryTicks != null ? (DateTime?)new DateTime(save.deliveryTicks.Value) : null;

            if (!string.IsNullOrEmpty(save.bestTimes))
            {
                this.bestTime = new BestTimePair(save.bestTimes);
            }


        }
        else
        {
            // With no usable save, an explicit id sets carId and decal "1". Without an id, the
            // defaults from the constructor stay.
            if (!string.IsNullOrEmpty(id))
            {
                this.carId = id;
                this.currentDecalId = "1";
            }
        }
    }

    public void Save(bool force = false)
    {
        // Without changes and without force, nothing is written. The flag is cleared only after a
        // write.
        if (hasChanges || force)
        {
            SaveManager.Instance.SetString(GetPrefsKey(), this.GetSaveString());
            hasChanges = false;
        }
    }

    public string GetSaveString()
    {
        CarSave save = new CarSave();
        save.version = SaveVersion;

        save.id = this.carId;
        save.currentColor = this.currentColorId;
        save.currentDecal = this.currentDecalId;
        save.currentDecalColor = this.currentDecalColorId;
        save.currentPartGroup = this.currentPartGroupId;

        save.ownedDecals = this.ownedDecals;

        save.ownedPartGroups = this.ownedPartGroups;

        foreach (var status in this.upgradeStatuses)
        {
            CarSave.Upgrade upgradeSave = status.Value.GetSave();
            // GetSave does not set the type, so the dictionary key supplies it.
            upgradeSave.type = status.Key;
            save.upgrades.Add(upgradeSave);
        }

        save.deliveryTicks = this.deliveryDate != null ? (long?)(this.deliveryDate.Value.Ticks) : null;

        save.bestTimes = bestTime.ToSaveString();

        // The version digit comes before the JSON, for example "2{...}", which is the form
        // LoadFromString expects.
        return SaveVersion + save.ToJson();
    }

    public string GetNotifId()
    {
        return "carnotif" + this.carId;
    }

    public string GetPrefsKey()
    {
        // For example, carId "01" gives "PC_01".
        return BasePrefsKey + carId;
    }

    public static string GetPrefsKey(string id)
    {
        return BasePrefsKey + id;
    }
    #endregion
}
