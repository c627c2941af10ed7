/*
 * Serializable lootbox offer triggered by a tier unlock or car purchase, with duration and hard
 * price.
 */
using System;

[Serializable]
public class SpecialLootboxOfferData
{
    public enum Condition
    {
        UnlockedTier,
        CarBought
    }

    public string id;
    public Condition conditionType;
    public int conditionValue;
    public int durationHours;
    public int priceHard;
    public string lootboxId;
}
