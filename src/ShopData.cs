/*
 * Serializable catalogue of shop content: plain items, special item groups, boss cars, starter
 * packs, one-time and special lootbox offers, and IAP entries. Arrays start empty rather than
 * null. Lookups use Array.Find, which returns null when nothing matches and the first entry when
 * ids or tiers repeat.
 */
using System;
using System.Linq;

[Serializable]
public class ShopData
{
    public const string UnlimitedFuelId = "unlimited_fuel";
    public const string FuelExtensionId = "ext_fuel";
    public Item[] items = new Item[0];
    public ShopSpecialItemData[] specialItems = new ShopSpecialItemData[0];
    public BossCarShopItem[] bossItems = new BossCarShopItem[0];
    public StarterPackData[] starterPacks = new StarterPackData[0];
    public OneTimeOfferData[] oneTimeOffers = new OneTimeOfferData[0];
    public SpecialLootboxOfferData[] specialLootboxOffers = new SpecialLootboxOfferData[0];
    public IAPData[] iaps = new IAPData[0];

    public IAPData GetIAPData(string id)
    {
        return Array.Find(iaps, i => i.id == id);
    }

    public BossCarShopItem GetBossCar(string id)
    {
        return Array.Find(bossItems, b => b.id == id);
    }

    public BossCarShopItem GetBossCar(int tier)
    {
        return Array.Find(bossItems, b => b.tier == tier);
    }

    public Item GetNormalItem(string id)
    {
        return Array.Find(items, i => i.id == id);
    }

    /// <summary>
    /// Keeps the order of items and gives an empty array when none match.
    /// </summary>
    public Item[] GetNormalItemsByType(CurrencyType currencyType)
    {
        var itemList = new System.Collections.Generic.List<Item>();
        foreach (var item in items)
        {
            if (item.type == currencyType)
            {
                itemList.Add(item);
            }
        }
        return itemList.ToArray();
    }

    /// <summary>
    /// Finds the group whose ContainsId accepts the id, then that id's variant inside it; null when
    /// no group matches.
    /// </summary>
    public ShopSpecialItemData.Variant GetSpecialItem(string id)
    {
        var group = Array.Find(specialItems, g => g.ContainsId(id));
        return group != null ? Array.Find(group.variants, v => v.id == id) : null;
    }

    /// <summary>
    /// Uses the first group allowing the tier. A non-default variant wins only when it is the sole
    /// one whose condition holds: two qualifying variants, like zero, fall back to the default.
    /// Null when no group allows the tier.
    /// </summary>
    public ShopSpecialItemData.Variant GetSpecialItem(int playerTier, int playerCash, int playerPremium)
    {
        var group = Array.Find(specialItems, s => s.allowedTiers.Contains(playerTier));
        if (group == null)
        {
            return null;
        }

        var qualifying = Array.FindAll(group.variants, v => !v.isDefault && v.IsConditionSatisfied(playerCash, playerPremium));
        if (qualifying.Length == 1)
        {
            return qualifying.Single();
        }

        return Array.Find(group.variants, v => v.isDefault);
    }

    public StarterPackData GetStarterPack(string id)
    {
        return Array.Find(starterPacks, sp => sp.id == id);
    }

    [Serializable]
    public class Item
    {
        public string id;
        public CurrencyType type;
        public int order;
        public string titleId;
        public Reward amount;
        public Reward freeAmount;
        public string extra;
    }

    [Serializable]
    public class BossCarShopItem
    {
        public string id;
        public int tier;
        public string carId;
    }
}
