/*
 * Holds one car's saved state as a flat record for JsonMapper, with short JsonAlias keys on most
 * fields and one nested Upgrade record per upgrade type. PlayerCar fills one in GetSaveString and
 * turns the JSON back into fields in LoadFromString.
 */
using System;
using System.Collections.Generic;
using TBE.LitJson;

public class CarSave
{
    /// <summary>
    /// Per-type upgrade record. CarUpgradeStatus.GetSave writes it and CarUpgradeStatus.Load reads
    /// it. deliveryTicks is 0 when no delivery is pending.
    /// </summary>
    public class Upgrade
    {
        [JsonAlias("t")]
        public UpgradeType type;
        [JsonAlias("us")]
        public int usedLevel;
        [JsonAlias("unl")]
        public int unlockedLevel;
        [JsonAlias("dt")]
        public long deliveryTicks;
        [JsonAlias("sp")]
        public SubPartRarity[] subPartRarities = new SubPartRarity[0];
    }

    [JsonAlias("v")]
    public int version;
    public string id;

    [JsonAlias("cc")]
    public int currentColor;

    [JsonAlias("dc")]
    public int currentDecalColor;

    [JsonAlias("cd")]
    public string currentDecal;
    [JsonAlias("cpg")]
    public string currentPartGroup;

    [JsonAlias("od")]
    public List<string> ownedDecals = new List<string>();

    [JsonAlias("opg")]
    public List<string> ownedPartGroups = new List<string>();

    [JsonAlias("u")]
    public List<Upgrade> upgrades = new List<Upgrade>();

    /// <summary>
    /// Null when the car has no delivery date. PlayerCar maps null to and from its own nullable
    /// deliveryDate.
    /// </summary>
    [JsonAlias("dt")]
    public long? deliveryTicks;

    [JsonAlias("bt")]
    public string bestTimes;

    public string ToJson()
    {
        return JsonMapper.ToJson(this);
    }

    /// <summary>
    /// Any exception from JsonMapper gives null. LoadFromString treats null like an empty save.
    /// </summary>
    public static CarSave FromJson(string jsonString)
    {
        try
        {
            return JsonMapper.ToObject<CarSave>(jsonString);
        }
        catch(Exception)
        {
            return null;
        }
    }
}
