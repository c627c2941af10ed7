/// <summary>
/// What a lootbox is bought with; Time boxes are free once their countdown has run out.
/// </summary>
public enum LootboxPurchaseCurrency
{
    CurrencySoft,
    CurrencyPremium,
    CurrencyVersus,
    Time
}
