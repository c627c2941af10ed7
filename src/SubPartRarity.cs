/// <summary>
/// Stored as one decimal digit per socket (SubPartGroup), so the values stay within 0-9.
/// </summary>
public enum SubPartRarity
{
    None = 0,
    Common = 1,
    Uncommon = 2,
    Rare = 3,
    Epic = 4
}
