/*
 * Serves as one lookup point for menu art: sprites, prefabs and colors set on a prefab spawned
 * from Resources, plus static helpers that build Resources paths from ids, enum values and stage
 * numbers. The Instance getter spawns the component on first use. Create replaces any existing
 * copy, and CleanUp destroys it so the next access spawns a fresh one. Path helpers that go
 * through GetSprite fall back to errorSprite, and reading it may itself trigger that spawn, while
 * GameObject lookups return null instead. The array-backed getters depend on the inspector arrays
 * being filled in the order their switch statements index them.
 */
using System;
using UnityEngine;

public class MenuSprites : MonoBehaviour 
{
    /// <summary>
    /// An alternative key into the same three currencyIcons slots that GetCurrencyIcon reads for
    /// CurrencyType.
    /// </summary>
    public enum CurrencySpriteType
    {
        CashColor,
        PremiumColor,
        VersusColor,
    }

    /// <summary>
    /// Resources key handed to CreationHelper.SpawnLocal by Create.
    /// </summary>
    private const string PrefabPath = "MenuSprites";
    /// <summary>
    /// Cached singleton: null until Instance or Create runs, and set back to null by CleanUp.
    /// </summary>
    private static MenuSprites instance;

    public Sprite cashIcon;
    public Sprite premiumCurrencyIcon;
    /// <summary>
    /// Fallback returned by GetSprite on a failed load, and by several id-based helpers on empty
    /// ids or missed lookups.
    /// </summary>
    public Sprite errorSprite;

    public Sprite arrowUp;
    public Sprite arrowDown;

    /// <summary>
    /// Indexed directly by the UpgradeType integer value, so the element order must follow that
    /// enum.
    /// </summary>
    public Sprite[] upgradeIcons;

    public Sprite distanceQuarter;
    public Sprite distanceHalf;

    /// <summary>
    /// Four entries: Easy, Challenging, Difficult and Impossible at indices 0 to 3.
    /// </summary>
    public Sprite[] difficultySprites;

    /// <summary>
    /// Slots 0, 1 and 2 hold Cash, Premium and Versus, and both GetCurrencyIcon overloads read
    /// them.
    /// </summary>
    public Sprite[] currencyIcons;
    /// <summary>
    /// Six slots: 0 to 2 are the pictures for variant 0 and 3 to 5 the pictures for any other
    /// variant, each block ordered Cash, Premium, Versus.
    /// </summary>
    public Sprite[] currencyPics;

    public Sprite checkSprite;
    public Sprite crossSprite;

    public Sprite iconUnlock;

    /// <summary>
    /// Indexed by tier minus one, and GetTierLoaderSprite returns errorSprite when the tier exceeds
    /// the length.
    /// </summary>
    public Sprite[] tierLoaderBackgrounds;

    /// <summary>
    /// Also indexed by tier minus one, in GetTierIcon.
    /// </summary>
    public Sprite[] tierIcons;

    public Sprite[] dailyCharacters;

    public Sprite policeBadge;

    [SerializeField]
    private Sprite[] subPartIconSprites; 

    [SerializeField]
    private Sprite[] cardSprites;

    public Sprite blueprintIcon;
    public Sprite blueprintCard;

    [SerializeField]
    private GameObject[] lootboxes;
    [SerializeField]
    private GameObject[] lootboxAnims;

    [SerializeField]
    private Color currencyCashColor;
    [SerializeField]
    private Color currencyPremiumColor;
    [SerializeField]
    private Color currencyVersusColor;

    [SerializeField]
    private Color commonRarityColor;
    [SerializeField]
    private Color uncommonRarityColor;
    [SerializeField]
    private Color rareRarityColor;
    [SerializeField]
    private Color epicRarityColor;

    public Color normalCarTextColor = Color.white;
    public Color specialCarTextColor = Color.white;
    public Color lockedSocketColor;

    [SerializeField]
    private Sprite subPartSocketLockSprite;

    [SerializeField]
    private GameObject currencyBigCashPrefab;
    [SerializeField]
    private GameObject currencyBigPremiumPrefab;
    [SerializeField]
    private GameObject currencyBigVersusPrefab;

    public GameObject carPreviewQuad;

    [SerializeField]
    private Color commonDropRarityColor;
    [SerializeField]
    private Color uncommonDropRarityColor;
    [SerializeField]
    private Color rareDropRarityColor;
    [SerializeField]
    private Color epicDropRarityColor;
    public Color blueprintDropRarityColor;

    /// <summary>
    /// Lookup table for GetCurrencyTextTag, where each currency and variant pair maps to one
    /// bracketed tag.
    /// </summary>
    private CurrencyTextTag[] currencyTextTags = new[]
        {
            new CurrencyTextTag("[vers]", CurrencyType.Versus, 0), //Regular
            new CurrencyTextTag("[gold]", CurrencyType.Premium, 0),
            new CurrencyTextTag("[cash]", CurrencyType.Cash, 0),

            new CurrencyTextTag("[vswh]", CurrencyType.Versus, 1), //White
            new CurrencyTextTag("[gowh]", CurrencyType.Premium, 1),
            new CurrencyTextTag("[cawh]", CurrencyType.Cash, 1),

            new CurrencyTextTag("[vsbl]", CurrencyType.Versus, 2), //Black
            new CurrencyTextTag("[gobl]", CurrencyType.Premium, 2),
            new CurrencyTextTag("[cabl]", CurrencyType.Cash, 2),
        };

    /// <summary>
    /// Pairs a tag string with the currency and variant it stands for, and GetCurrencyTextTag
    /// compares these field by field.
    /// </summary>
    private struct CurrencyTextTag
    {
        public CurrencyType currency;
        public int variant;
        public string name;

        public CurrencyTextTag(string name, CurrencyType currency, int variant)
        {
            this.name = name;
            this.currency = currency;
            this.variant = variant;
        }
    }

    public static MenuSprites Instance
    {
        // Spawns the singleton on first access, so any static helper that falls back to
        // errorSprite can create it as a side effect.
        get 
        { 
            if (instance == null)
            {
                Create();
            }
            return instance;
        }
    }

    public static void Create()
    {
        // Destroys any existing instance before assigning the new one, which is spawned under
        // PersistentAnchor at the origin.
        if (instance != null)
        {
            CleanUp();
        }

        instance = CreationHelper.SpawnLocal<MenuSprites>(PrefabPath, PersistentAnchor.Get(), new Vector3());
    }

    public static Sprite GetSprite(string path) 
    {
        // Resources.Load returns null for a missing path, and that case becomes errorSprite so
        // callers get the error sprite instead of null.
        Sprite sprite = Resources.Load<Sprite>(path);

        if (sprite == null) 
        {
            return Instance.errorSprite;
        }

        return sprite;
    }

    public static GameObject GetGameObject(string path) 
    {
        GameObject gameObject = Resources.Load<GameObject>(path);

        if (gameObject == null) 
        {
            return null;
        }

        return gameObject;
    }

    /// <summary>
    /// Builds the Resources key from the tier number, e.g. 3 gives "Sprites/Tiers/tier_3"; the
    /// string overload below accepts ids that are not plain numbers.
    /// </summary>
    public static Sprite GetTierSprite(int tierNum) 
    {
        string path = "Sprites/Tiers/tier_" + tierNum;

        return GetSprite(path);
    }

	public static Sprite GetTierSprite(string id) 
	{
		string path = "Sprites/Tiers/tier_" + id;

		return GetSprite(path);
	}

    public Sprite GetTierIcon(int tierNum) 
    {
        // Tiers are one-based here, so tier 1 reads tierIcons[0].
        return tierIcons[tierNum - 1];
    }

    public Sprite GetUpgradeIcon(UpgradeType upgradeType)
    {
        // Casts the enum to an array index, so an enum value past the array length throws.
        return upgradeIcons[(int)upgradeType];
    }        

    public static Sprite GetManufacturerSprite(string id)
    {
        return GetSprite("Sprites/Manufacturers/" + id);
    }

    /// <summary>
    /// Builds "Sprites/Upgrades/&lt;prefix&gt;&lt;stage&gt;" from a per-type prefix, e.g. Turbo at
    /// stage 2 gives "Sprites/Upgrades/turbo_2". Intake maps to the "exhaust_" prefix, and a type
    /// outside the switch leaves the prefix empty so only the stage number remains.
    /// </summary>
    public static Sprite GetUpgradeSprite(UpgradeType upgrade, int stage)
    {
        string upgradeName = string.Empty;
        switch (upgrade)
        {
            case UpgradeType.Engine:
                upgradeName = "engine_";
                break;
            case UpgradeType.Turbo:
                upgradeName = "turbo_";
                break;
            case UpgradeType.Intake:
                upgradeName = "exhaust_";
                break;
            case UpgradeType.Nitro:
                upgradeName = "nitro_";
                break;
            case UpgradeType.Body:
                upgradeName = "body_";
                break;
            case UpgradeType.Tires:
                upgradeName = "tires_";
                break;
            case UpgradeType.Gearbox:
                upgradeName = "gearbox_";
                break;
        }

        upgradeName += stage;

        return GetSprite("Sprites/Upgrades/" + upgradeName);
    }

    /// <summary>
    /// Uses the same naming as GetUpgradeSprite but loads from the Prefabs subfolder, and returns
    /// null rather than errorSprite when nothing is found.
    /// </summary>
    public static GameObject GetUpgradeGameObject(UpgradeType upgrade, int stage)
    {
        string upgradeName = string.Empty;
       
        switch (upgrade)
        {
            case UpgradeType.Engine:
                upgradeName = "engine_";
                break;
            case UpgradeType.Turbo:
                upgradeName = "turbo_";
                break;
            case UpgradeType.Intake:
                upgradeName = "exhaust_";
                break;
            case UpgradeType.Nitro:
                upgradeName = "nitro_";
                break;
            case UpgradeType.Body:
                upgradeName = "body_";
                break;
            case UpgradeType.Tires:
                upgradeName = "tires_";
                break;
            case UpgradeType.Gearbox:
                upgradeName = "gearbox_";
                break;
        }

        upgradeName += stage;
        
        GameObject upgradeObject = Resources.Load<GameObject>("Sprites/Upgrades/Prefabs/" + upgradeName);
        if (upgradeObject == null)
        {
            return null;
        }

        // Renames the object Resources.Load returned to its key, e.g. "engine_1".
        upgradeObject.name = upgradeName;

        return upgradeObject;            
    }

    /// <summary>
    /// Empty or null names get errorSprite, but a name missing from the sheet gets null.
    /// </summary>
    public static Sprite GetDecalIcon(string iconName)
    {
		if (string.IsNullOrEmpty(iconName))
		{
			return Instance.errorSprite;
		}

        // Loads every sprite in the decal sheet on each call and scans for an exact,
        // case-sensitive name match, and the first match wins.
        Sprite[] sprites = Resources.LoadAll<Sprite>("Sprites/spritesheet_decals_icons");
        for (int i = 0; i < sprites.Length; i++)
        {
            if (sprites[i].name == iconName)
            {
                return sprites[i];
            }
        }

        return null;
    }

    public Sprite GetDistanceSprite(RaceDistance distance)
    {
        // Every distance other than Quarter, including any unlisted value, shows the half sprite.
        if (distance == RaceDistance.Quarter)
        {
            return distanceQuarter;
        }
        return distanceHalf;
    }

    public Sprite GetDifficultySprite(RaceDifficulty difficulty)
    {
        switch (difficulty)
        {
            case RaceDifficulty.Easy:
                return difficultySprites[0];
            case RaceDifficulty.Challenging:
                return difficultySprites[1];
            case RaceDifficulty.Difficult:
                return difficultySprites[2];
            case RaceDifficulty.Impossible:
                return difficultySprites[3];
        }

        // Unlisted difficulty values fall back to the Easy sprite.
        return difficultySprites[0];
    }

    public Sprite GetCurrencyIcon(CurrencyType type)
    {
        switch (type)
        {
            case CurrencyType.Cash:
                return currencyIcons[0];
            case CurrencyType.Premium:
                return currencyIcons[1];
            case CurrencyType.Versus:
                return currencyIcons[2];
        }

        // An unlisted currency throws rather than returning a placeholder.
        throw new ArgumentOutOfRangeException();
    }

    public Sprite GetCurrencyIcon(CurrencySpriteType type)
    {
        switch (type)
        {
            case CurrencySpriteType.CashColor:
                return currencyIcons[0];
            case CurrencySpriteType.PremiumColor:
                return currencyIcons[1];
            case CurrencySpriteType.VersusColor:
                return currencyIcons[2];
        }

        throw new ArgumentOutOfRangeException();
    }

    public Sprite GetCurrencyPic(CurrencyType type, int variant = 0)
    {
        // Variant 0 reads the first block of three, and any other value, including 2 or a
        // negative, reads the second block. For example, Premium with variant 1 gives index 3 + 1
        // = 4.
        var varOffset = variant == 0 ? 0 : 3;

        switch (type)
        {
            case CurrencyType.Cash:
                return currencyPics[varOffset + 0];
            case CurrencyType.Premium:
                return currencyPics[varOffset + 1];
            case CurrencyType.Versus:
                return currencyPics[varOffset + 2];
        }

        throw new ArgumentOutOfRangeException("type", type, null);
    }

    public Color GetCurrencyColor(CurrencyType type)
    {
        switch (type)
        {
            case CurrencyType.Cash:
                return currencyCashColor;
            case CurrencyType.Premium:
                return currencyPremiumColor;
            case CurrencyType.Versus:
                return currencyVersusColor;
            default:
                // Unlisted currencies come back red rather than throwing.
                return Color.red;
        }
    }

    public GameObject GetLootboxObject(int variant)
    {
        // Clamps out-of-range variants to the ends, e.g. variant 7 with three prefabs returns
        // index 2 and -1 returns index 0.
        return lootboxes[Mathf.Clamp(variant, 0, lootboxes.Length - 1)];    
    }

    public GameObject GetLootboxAnimObject(int variant)
    {
        return lootboxAnims[Mathf.Clamp(variant, 0, lootboxAnims.Length - 1)];
    }

    public GameObject GetBigCurrencyPrefab(CurrencyType currencyType)
    {
        switch (currencyType)
        {
            case CurrencyType.Cash:
                return currencyBigCashPrefab;
            case CurrencyType.Premium:
                return currencyBigPremiumPrefab;
            case CurrencyType.Versus:
                return currencyBigVersusPrefab;
        }
        return null;
    }

    /// <summary>
    /// Ids containing "boss" or "rivalrace" load the "_big" art and others load "_small", e.g.
    /// "zone3" gives "Sprites/Map/zone3_small". Null or empty ids return null rather than
    /// errorSprite.
    /// </summary>
    public Sprite GetMapSprite(string id)
    {
        if (!string.IsNullOrEmpty(id))
        {
            if (id.Contains("boss") || id.Contains("rivalrace"))
            {
                return GetSprite("Sprites/Map/" + id + "_big");
            }
            return GetSprite("Sprites/Map/" + id + "_small");
        }
        return null;
    }

    /// <summary>
    /// Picks the same _big or _small suffix as GetMapSprite but loads from the Prefabs subfolder.
    /// The id must not be null, because Contains is called on it directly.
    /// </summary>
    public GameObject GetMapGameObject(string id)
    {
        GameObject mapGameObject = null;
        string mapGameObjectName = string.Empty; 

        if (id.Contains("boss") || id.Contains("rivalrace"))
        {
            mapGameObjectName = id + "_big";
            mapGameObject = Resources.Load<GameObject>("Sprites/Map/Prefabs/" + mapGameObjectName);
        }
        else 
        {
            mapGameObjectName = id + "_small";
            mapGameObject = Resources.Load<GameObject>("Sprites/Map/Prefabs/" + mapGameObjectName);
        }

        // Only a found prefab is renamed to its suffixed key, and a miss returns null.
        if (mapGameObject != null)
        {
            mapGameObject.name = mapGameObjectName;    
        }

        return mapGameObject;            
    }

    /// <summary>
    /// Uses the "_big" suffix in the map folder for any non-empty id, without the boss check
    /// GetMapSprite applies.
    /// </summary>
    public static Sprite GetBigCharacterSprite(string id)
    {
		if (!string.IsNullOrEmpty(id))
		{
            return GetSprite("Sprites/Map/" + id + "_big");
		}

		return Instance.errorSprite;
    }

    public static GameObject GetBigCharacterGameObject(string id)
    {
		if (!string.IsNullOrEmpty(id))
		{
            return GetGameObject("Sprites/Map/Prefabs/" + id + "_big");
		}
		return null;
    }

    public static Sprite GetCharacterNameSprite(string id)
    {
        if (!string.IsNullOrEmpty(id))
        {
            Sprite[] bossSprites = Resources.LoadAll<Sprite>("Sprites/spritesheet_name_boss");
            // Matches by prefix: the first sprite in the boss name sheet whose name starts with id
            // is taken, so an id that prefixes several names returns whichever comes first in the
            // loaded array. A miss falls back to errorSprite through Unity's implicit null test.
            var characterNameSprite = Array.Find(bossSprites, s => s.name.StartsWith(id));
            if (!characterNameSprite)
            {
                characterNameSprite = Instance.errorSprite;
            }
            return characterNameSprite;
        }
        return Instance.errorSprite;
        
    }

    public static Sprite GetIAPSprite(string id)
    {
        // Every "cash" in the id becomes "silver" before the lookup, e.g. "cash_pack" resolves to
        // "Sprites/Shop/silver_pack". The id must not be null.
        id = id.Replace("cash", "silver");
        return GetSprite("Sprites/Shop/" + id);
    }

    public static GameObject GetIAPGameObject(string id)
    {
        // Applies the same rename as GetIAPSprite, returning null for a missing prefab.
        id = id.Replace("cash", "silver");
        return GetGameObject("Sprites/Shop/Prefabs/" + id);
    }

    public Sprite GetTierLoaderSprite(int tier)
    {
        // Only the upper bound is checked: with four backgrounds, tier 4 reads index 3 and tier 5
        // returns errorSprite. The tier must be at least 1.
        if (tier > tierLoaderBackgrounds.Length)
        {
            return errorSprite;
        }
        return tierLoaderBackgrounds[tier - 1];
    }

    public Sprite GetSubPartIcon(SubPartType subPartType)
    {
        // Locked uses the dedicated socket lock sprite, and unlisted types return null.
        switch (subPartType)
        {
            case SubPartType.Locked:
                return subPartSocketLockSprite;
            case SubPartType.Power:
                return subPartIconSprites[0];
            case SubPartType.Weight:
                return subPartIconSprites[1];
            case SubPartType.Grip:
                return subPartIconSprites[2];
            case SubPartType.Gearbox:
                return subPartIconSprites[3];
            case SubPartType.NitroPower:
                return subPartIconSprites[4];
        }
        return null;
    }

    public Sprite GetSubPartBackground(SubPartRarity rarity)
    {
        switch (rarity)
        {
            // None and Common share the first card.
            case SubPartRarity.None:
                return cardSprites[0];
            case SubPartRarity.Common:
                return cardSprites[0];
            case SubPartRarity.Uncommon:
                return cardSprites[1];
            case SubPartRarity.Rare:
                return cardSprites[2];
            case SubPartRarity.Epic:
                return cardSprites[3];
        }
        return null;
    }

    public Sprite GetLootboxDropBackground(LootboxDropRarity rarity)
    {
        switch (rarity)
        {
            // Mirrors GetSubPartBackground for lootbox rarities.
            case LootboxDropRarity.None:
                return cardSprites[0];
            case LootboxDropRarity.Common:
                return cardSprites[0];
            case LootboxDropRarity.Uncommon:
                return cardSprites[1];
            case LootboxDropRarity.Rare:
                return cardSprites[2];
            case LootboxDropRarity.Epic:
                return cardSprites[3];
        }
        return null;
    }

    public Color GetRarityColor(SubPartRarity rarity)
    {
        switch (rarity)
        {
            // None and any unlisted rarity stay white, and the others read the serialized rarity
            // colors.
            case SubPartRarity.None:
                return Color.white;
            case SubPartRarity.Common:
                return commonRarityColor;
            case SubPartRarity.Uncommon:
                return uncommonRarityColor;
            case SubPartRarity.Rare:
                return rareRarityColor;
            case SubPartRarity.Epic:
                return epicRarityColor;
        }
        return Color.white;
    }

    public Color GetDropRarityColor(SubPartRarity rarity)
    {
        // Uses the same keys as GetRarityColor but reads the drop palette.
        switch (rarity)
        {
            case SubPartRarity.None:
                return Color.white;
            case SubPartRarity.Common:
                return commonDropRarityColor;
            case SubPartRarity.Uncommon:
                return uncommonDropRarityColor;
            case SubPartRarity.Rare:
                return rareDropRarityColor;
            case SubPartRarity.Epic:
                return epicDropRarityColor;
        }
        return Color.white;
    }

    public string GetCurrencyTextTag(CurrencyType currency, int variant)
    {
        // Finds the first tag matching both currency and variant, e.g. Premium with variant 1
        // gives "[gowh]". A pair not in the table, such as variant 3, yields an empty string.
        int index = currencyTextTags.FindIndex(t => t.currency == currency && t.variant == variant);
        if (index == -1)
        {
            return string.Empty;
        }
        return currencyTextTags[index].name;
    }

    public static void CleanUp()
    {
        // Destroys the spawned GameObject and clears the cache so the next Instance access spawns
        // a new copy, and does nothing when no instance exists.
        if (instance != null)
        {
            Destroy(instance.gameObject);
            instance = null;
        }
    }

    private static string GetTag()
    {
        return "[MenuSprites] ";
    }
}
