using System;

/// <summary>
/// One store product: its id, what buying it awards, and its reference price in USD, used when
/// the store gives no localized price and for spending totals.
/// </summary>
[Serializable]
public class IAPData
{
    public string id;
    public ShopItemType type;
    public float referencePrice;
}
