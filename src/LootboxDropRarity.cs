/// <summary>
/// Rarity of a drop; the unpack window shows its lowercased name as text.
/// </summary>
public enum LootboxDropRarity
{
    None,
    Common,
    Uncommon,
    Rare,
    Epic
}
