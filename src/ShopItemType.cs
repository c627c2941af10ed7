/// <summary>
/// What a store purchase awards (StoreManager.AwardItem).
/// </summary>
public enum ShopItemType
{
    Currency,
    SpecialCurrency,
    BossCar,
    StarterPack,
    Fuel,
    OneTimeOffer
}
