using System;
using System.Collections.Generic;

/// <summary>
/// Reads the version-1 text format: fields split by ';', upgrades as "type,unlocked.used.ticks"
/// pairs, lists split by ','.
/// </summary>
public static class LegacySaveParser
{
    const char SaveSeparator = ';';
    const char UpgradeSaveSeparator = ',';
    const char UpgradeSecSaveSeparator = '.';

    public static CarSave ParseCarSave(string saveString)
    {
        if (string.IsNullOrEmpty(saveString))
        {
            return null;
        }

        CarSave save = new CarSave();

        // Index 2 is skipped. Short or non-numeric input throws here rather than returning null.
        string[] strValues = saveString.Split(SaveSeparator);

        save.version = int.Parse(strValues[0]);
        save.id = strValues[1];

        save.currentColor = int.Parse(strValues[3]);
        save.upgrades = GetUpgradeStatuses(strValues[4]);
        save.deliveryTicks = long.Parse(strValues[5]);
        // The JSON format stores no delivery as null, so 0 is normalized to match.
        if (save.deliveryTicks == 0) save.deliveryTicks = null;
        save.currentDecal = strValues[6];
        save.ownedDecals = !string.IsNullOrEmpty(strValues[7]) ? new List<string>(strValues[7].Split(UpgradeSaveSeparator)) : new List<string>();
        save.currentDecalColor = int.Parse(strValues[8]);

        save.ownedPartGroups = !string.IsNullOrEmpty(strValues[9]) ? new List<string>(strValues[9].Split(UpgradeSaveSeparator)) : new List<string>();
        save.currentPartGroup = strValues[10];
        if (!string.IsNullOrEmpty(strValues[11])) 
                save.bestTimes = strValues[11];

        return save;
    }

    private static List<CarSave.Upgrade> GetUpgradeStatuses(string saveString)
    {
        string[] split = saveString.Split(UpgradeSaveSeparator);
        List<CarSave.Upgrade> upgrades = new List<CarSave.Upgrade>();

        // Entries come in pairs of type then "unlocked.used.ticks"; an odd count throws on the
        // missing second half.
        for (int i = 0; i < split.Length; i += 2)
        {
            CarSave.Upgrade upgrade = new CarSave.Upgrade();
            upgrade.type = (UpgradeType)int.Parse(split[i]);

            string[] split2 = split[i + 1].Split(UpgradeSecSaveSeparator);

            upgrade.unlockedLevel = int.Parse(split2[0]);
            upgrade.usedLevel = int.Parse(split2[1]);
            upgrade.deliveryTicks = long.Parse(split2[2]);
            
            upgrades.Add(upgrade);
        }

        return upgrades;
    }
}
