using System;
using UnityEngine;

[Serializable]
public class LootboxData
{
    /// <summary>
    /// One possible drop (or, in an unpacked lootbox, one drop received). itemId names the sub part
    /// or blueprint in the inventory.
    /// </summary>
    [Serializable]
    public class Drop
    {
        public LootboxDropType type;
        public string itemId;
        public int amount = 1;
        public LootboxDropRarity rarity;
        public int weight = 1;
    }

    public string id;
    public int spriteId;
    public string colorHex;
    public LootboxPurchaseCurrency reqCurrencyType;
    /// <summary>
    /// The price in each tier, from tier 1; for a Time box the seconds between two claims.
    /// </summary>
    public int[] costs = new int[0];
    public int dropCount = 1;
    public Drop[] drops = new Drop[0];

    public int GetCost(int tier)
    {
        return costs[Mathf.Clamp(tier - 1, 0, costs.Length - 1)];
    }
}
