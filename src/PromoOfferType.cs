/// <summary>
/// Kind of promo pack a tab shows; it picks how the tab's title is set.
/// </summary>
public enum PromoOfferType
{
    StarterPack,
    OneTimeOffer
}
