/*
 * Turns the version-1 save string into a CarSave. That string is ';'-separated, with a
 * ','-separated upgrade list and '.'-separated values for each upgrade. A bad number or too few
 * fields throws, because nothing here catches.
 */
using System;
using System.Collections.Generic;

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

        // The fields read are: 0 version, 1 id, 3 color, 4 upgrades, 5 delivery ticks, 6 decal, 7
        // owned decals, 8 decal color, 9 owned part groups, 10 current part group and 11 best
        // times.
        string[] fields = saveString.Split(SaveSeparator);

        save.version = int.Parse(fields[0]);
        save.id = fields[1];

        save.currentColor = int.Parse(fields[3]);
        save.upgrades = GetUpgradeStatuses(fields[4]);
        save.deliveryTicks = long.Parse(fields[5]);
        // 0 ticks means no delivery, which CarSave stores as null.
        if (save.deliveryTicks == 0) save.deliveryTicks = null;
        save.currentDecal = fields[6];
        // An empty field gives an empty list. Splitting "" would give a list holding one empty id.
        save.ownedDecals = !string.IsNullOrEmpty(fields[7]) ? new List<string>(fields[7].Split(UpgradeSaveSeparator)) : new List<string>();
        save.currentDecalColor = int.Parse(fields[8]);

        save.ownedPartGroups = !string.IsNullOrEmpty(fields[9]) ? new List<string>(fields[9].Split(UpgradeSaveSeparator)) : new List<string>();
        save.currentPartGroup = fields[10];
        if (!string.IsNullOrEmpty(fields[11])) 
                save.bestTimes = fields[11];

        return save;
    }

    /// <summary>
    /// Entries come in pairs: a type number, then "unlocked.used.ticks". For example, "3,2.1.0"
    /// gives type 3 with unlocked 2, used 1 and ticks 0. An odd count makes entries[i + 1] run past
    /// the end. The legacy format has no sub-part rarities, so each record keeps its empty array.
    /// </summary>
    private static List<CarSave.Upgrade> GetUpgradeStatuses(string saveString)
    {
        string[] entries = saveString.Split(UpgradeSaveSeparator);
        List<CarSave.Upgrade> upgrades = new List<CarSave.Upgrade>();

        for (int i = 0; i < entries.Length; i += 2)
        {
            CarSave.Upgrade upgrade = new CarSave.Upgrade();
            upgrade.type = (UpgradeType)int.Parse(entries[i]);

            string[] statusValues = entries[i + 1].Split(UpgradeSecSaveSeparator);

            upgrade.unlockedLevel = int.Parse(statusValues[0]);
            upgrade.usedLevel = int.Parse(statusValues[1]);
            upgrade.deliveryTicks = long.Parse(statusValues[2]);
            
            upgrades.Add(upgrade);
        }

        return upgrades;
    }
}
