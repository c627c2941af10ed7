/*
 * Defines serializable car configuration data: decals, part groups, blueprint lootboxes,
 * blueprints, color presets and CarData itself. CarData holds base stats and rating, one upgrade
 * group per upgrade type, engine profiles, decals and part groups. Init must run before any method
 * that reads upgradeGroups, because it builds that dictionary from upgradeGroupsRaw. Upgraded
 * stats and ratings combine the base values with each upgrade type's level, and optionally with
 * equipped sub-parts. GetDescriptor turns the defaults into a fresh CarDescriptor.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Extensions.Printables;
using UnityEngine;

[Serializable]
public class CarDecalData
{
    /// <summary>
    /// "1" matches the fallback used by GetDefaultDecalId when a car has no decals.
    /// </summary>
    public string decalId = "1";
    public Price price;
    public int cashBonus;
}

[Serializable]
public class CarPartGroupData
{
    public string id;
    public string path;
    public string displayName;
    public Price price;
    public Reward winReward;
}

[Serializable]
public class BlankBlueprintLootboxData
{
    public string placeId;
    public string lootboxId;
    public int reqBlueprintCount;
}

[Serializable]
public class BlueprintData
{
    public int id;
    public string invId;
    public string carId;
}

/// <summary>
/// Определяет цвета кузова и бликов.
/// </summary>
[Serializable]
public class CarColorPreset
{
    public Color bodyColor;
    public Color specColor;

    public CarColorPreset()
    {

    }

    public CarColorPreset(Color bodyColor, Color specColor)
    {
        this.bodyColor = bodyColor;
        this.specColor = specColor;
    }
}

/// <summary>
/// Foundation for configuration details of a car to be used. (For example, for spawning a race opponent.)
/// </summary>
[Serializable]
public class CarData
{
    public string id = "0";

    public StatGroup stats = new StatGroup();

    public string displayName = "DefaultName";
    public string modelId = "0";
    public string iconId;
    
    public bool buyable;
    public bool upgradable = true;

    /// <summary>
    /// Starts with one entry, so GetDescriptor's colorIds[0] works on a default car.
    /// </summary>
    public int[] colorIds = new int[1];

    /// <summary>
    /// One default entry. GetDefaultCarDecal indexes [0] directly, while GetDefaultDecalId checks
    /// the length first.
    /// </summary>
    public CarDecalData[] decals =
    {
        new CarDecalData(),
    };

    public int tier;

    public Price price;
    public int xpForBuying;

    public int deliveryTime;
    public int deliverySkipCost;

    public int blueprintCount;

    /// <summary>
    /// One group per upgrade type. Init keys them by group.type, so a repeated type makes
    /// Dictionary.Add throw.
    /// </summary>
    public UpgradeGroup[] upgradeGroupsRaw =
    {
        new UpgradeGroup(UpgradeType.Engine),
        new UpgradeGroup(UpgradeType.Turbo),
        new UpgradeGroup(UpgradeType.Intake),
        new UpgradeGroup(UpgradeType.Nitro),
        new UpgradeGroup(UpgradeType.Body),
        new UpgradeGroup(UpgradeType.Tires),
        new UpgradeGroup(UpgradeType.Gearbox)
    };
    public int ratingBase;
    public int ratingMax;
    public DriveType driveType;

    public EngineProfile[] engineProfiles =
    {
        new EngineProfile(),
        new EngineProfile()
    };
    /// <summary>
    /// Null until Init runs. Every lookup by type uses the dictionary indexer, which throws
    /// KeyNotFoundException for a type with no group.
    /// </summary>
    public Dictionary<UpgradeType, UpgradeGroup> upgradeGroups;

    public CarPartGroupData[] partGroups = new CarPartGroupData[0];
    public int subPartTemplateIndex;

    /// <summary>
    /// Builds a new dictionary on each call, so calling Init again after editing upgradeGroupsRaw
    /// picks up the changes.
    /// </summary>
    public void Init()
    {
        upgradeGroups = new Dictionary<UpgradeType, UpgradeGroup>();

        foreach (UpgradeGroup group in upgradeGroupsRaw)
        {
            upgradeGroups.Add(group.type, group);
        }
    }

    /// <summary>
    /// Достает и высчитывает рейтинг заргузки на определенном уровне
    /// </summary>
    public int GetUpgradeRating(UpgradeType type, int level)
    {
        // The level is an index into the group's upgrades array, so level 0 reads the first entry.
        return upgradeGroups[type].upgrades[level].rankModifier;
    }

    /// <summary>
    /// Достает и высчитывает статистику заргузки на определенном уровне
    /// </summary>
    public Upgrade GetUpgrade(UpgradeType type, int upgradeLevel)
    {
        return upgradeGroups[type].upgrades[upgradeLevel];
    }

    /// <summary>
    /// Достает и высчитывает разницу в статистике заргузки, который увеличивается по уровням
    /// </summary>
    public StatGroup GetDifferenceBetweenUpgrades(UpgradeType upgradeType, int startLevel, int endLevel)
    {
        return upgradeGroups[upgradeType].DifferenceBetween(startLevel, endLevel);
    }

    /// <summary>
    /// Достает и высчитывает рейтинг статистику
    /// </summary>
    public StatGroup GetUpgradedStats(UpgradeVals upgradeLevels)
    {
        StatGroup total = stats;

        // Each type adds the stat difference from level 0 to that type's current level in
        // upgradeLevels.
        foreach (UpgradeType upgradeType in possibleUpgradeTypes)
        {
            total += upgradeGroups[upgradeType].DifferenceBetween(0, upgradeLevels[upgradeType]);
        }

        return total;
    }

    /// <summary>
    /// Adds the same upgrade differences, then one sub-part per filled socket. For each socket
    /// index it reads the equipped rarity, skips None, and takes the first matching sub-part of
    /// that rarity; with no match, the socket adds nothing.
    /// </summary>
    public StatGroup GetUpgradedStats(UpgradeVals upgradeLevels, SubPartGroup subPartGroup)
    {
        StatGroup total = stats;

        foreach (UpgradeType upgradeType in possibleUpgradeTypes)
        {
            total += upgradeGroups[upgradeType].DifferenceBetween(0, upgradeLevels[upgradeType]);
        }

        foreach (UpgradeType upgradeType in possibleUpgradeTypes)
        {
            SubPartSocket[] sockets = upgradeGroups[upgradeType].sockets;
            for (int i = 0; i < sockets.Length; i++)
            {
                SubPartRarity rarityInSocket = subPartGroup.GetPartRarity(upgradeType, i);
                if (rarityInSocket == SubPartRarity.None)
                {
                    continue;
                }

                SubPartSocket socket = sockets[i];
                SubPart socketPart = socket.matchingSubParts.Find(p => p.rarity == rarityInSocket);

                if (socketPart != null)
                {
                    total += socketPart.GetStats();
                }
            }
        }

        return total;
    }

    /// <summary>
    /// Высчитывает рейтинг с учетом улучшений по текущему уровню
    /// </summary>
    public int GetUpgradedRating(UpgradeVals upgradeLevels)
    {
        int total = 0;

        foreach (UpgradeType upgradeType in possibleUpgradeTypes)
        {
            total += GetUpgrade(upgradeType, upgradeLevels[upgradeType]).rankModifier;
        }

        return ratingBase + total;
    }

    /// <summary>
    /// Combines the same upgrade sum with the rating of each filled socket's first matching
    /// sub-part, chosen as in GetUpgradedStats, plus ratingBase.
    /// </summary>
    public int GetUpgradedRating(UpgradeVals upgradeLevels, SubPartGroup subPartGroup)
    {
        int total = 0;

        foreach (UpgradeType upgradeType in possibleUpgradeTypes)
        {
            total += GetUpgrade(upgradeType, upgradeLevels[upgradeType]).rankModifier;
        }

        foreach (UpgradeType upgradeType in possibleUpgradeTypes)
        {
            SubPartSocket[] sockets = upgradeGroups[upgradeType].sockets;
            for (int i = 0; i < sockets.Length; i++)
            {
                SubPartRarity rarityInSocket = subPartGroup.GetPartRarity(upgradeType, i);
                if (rarityInSocket == SubPartRarity.None)
                {
                    continue;
                }

                SubPartSocket socket = sockets[i];
                SubPart socketPart = socket.matchingSubParts.Find(p => p.rarity == rarityInSocket);

                if (socketPart != null)
                {
                    total += socketPart.rating;
                }
            }
        }

        return ratingBase + total;
    }

    /// <summary>
    /// Scans from the last profile backwards and returns the first whose upgradeLevel is at or
    /// below engineLevel, or null if none is. For example, profiles at levels 0 and 3 give the
    /// first for engine level 2 and the second for level 5; the result assumes ascending order.
    /// </summary>
    public EngineProfile GetEngineProfile(int engineLevel)
    {
        EngineProfile engineProfile = null;
        for (int i = engineProfiles.Length - 1; i >= 0; i--)
        {
            if (engineProfiles[i].upgradeLevel <= engineLevel)
            {
                engineProfile = engineProfiles[i];
                break;
            }
        }

        return engineProfile;
    }

    /// <summary>
    /// Достает декаль по id, если нет - null
    /// </summary>
    public CarDecalData GetCarDecal(string id)
    {
        // Array.Find returns null when no decal has this id.
        return Array.Find(decals, d => d.decalId == id);
    }

    public string GetDefaultDecalId()
    {
        return (decals.Length > 0) ? decals[0].decalId : "1";
    }

    public CarDecalData GetDefaultCarDecal()
    {
        return decals[0];
    }

    public bool IsDecalAvailable(string id)
    {
        return Array.Exists(decals, x => x.decalId == id);
    }

    public string GetDefaultPartGroupId()
    {
        // Returns null for a car with no part groups, so partGroupId in GetDescriptor can be null.
        return (partGroups.Length > 0) ? partGroups[0].id : null;
    }

    public bool HasPartGroups()
    {
        return partGroups.Length > 0;
    }

    /// <summary>
    /// Builds the default look: fresh upgrades and sub-parts, the first color, the default decal
    /// with decal color 0, and the first part group.
    /// </summary>
    public CarDescriptor GetDescriptor()
    {
        return new CarDescriptor
        {
            id = id,
            upgrades = new UpgradeVals(),
            subParts = new SubPartGroup(),
            colorId = colorIds[0],
            decalId = GetDefaultDecalId(),
            decalColorId = 0,
            partGroupId = GetDefaultPartGroupId()
        };
    }

    public bool HasBlueprintPrice()
    {
        return blueprintCount > 0;
    }

    public override string ToString()
    {
        return $"[CarData: id={id}, stats={stats}, displayName={displayName}, modelId={modelId}, iconId={iconId}, buyable={buyable}, tier={tier}, price={price}, colorIds={colorIds.ToPrintableString()}, engineProfiles={engineProfiles.ToPrintableString()}]";
    }
    
    /// <summary>
    /// GetUpgradedStats and GetUpgradedRating iterate these seven types, so each one needs a group
    /// in upgradeGroupsRaw.
    /// </summary>
    static readonly UpgradeType[] possibleUpgradeTypes =
    {
        UpgradeType.Engine, UpgradeType.Turbo, UpgradeType.Intake, UpgradeType.Nitro, UpgradeType.Body, UpgradeType.Tires, UpgradeType.Gearbox

    };
}
