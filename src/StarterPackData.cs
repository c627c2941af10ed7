/*
 * Serializable starter pack: gating flags and thresholds, then contents (a car, up to two currency
 * packs, unlimited fuel, a lootbox) and pricing and timing fields.
 */
using System;

[Serializable]
public class StarterPackData
{
    [Serializable]
    public class CurrencyPack
    {
        public string picId;
        public CurrencyType type;
        public int amount;
        public int betterOfferDelta;
        
        /// <summary>
        /// Amount 100 with delta 50 gives 150 for the better offer, otherwise 100.
        /// </summary>
        public int GetAmount(bool betterOffer)
        {
            return amount + (betterOffer ? betterOfferDelta : 0);
        }
        
        public Reward GetReward(bool betterOffer)
        {
            return Reward.WithCurrency(type, GetAmount(betterOffer));
        }
    }

    public string id;
    public int tier;
    
    public bool needsCarFromCurrentTier;
    public bool playerHasEndlessEnergy;
    public bool needsCashSpent;
    public float needsCashSpentMoreThanAmount;

    public string carId;
    public CurrencyPack currency1;
    public CurrencyPack currency2;
    public bool hasUnlimitedFuel;
    public int discountPercent;
    public float referenceCost;
    public int time;
    public bool needsSubPartsInstalled;
    public int subPartsLimit;
    public string lootboxId;
    public int betterOfferMinutes;

    public bool HasCar()
    {
        return !string.IsNullOrEmpty(carId);
    }

    public bool HasUnlimitedFuel()
    {
        return hasUnlimitedFuel;
    }

    /// <summary>
    /// A currency pack counts only when present and given a picture id; an amount alone does not.
    /// </summary>
    public bool HasCurrency1()
    {
        return currency1 != null && !string.IsNullOrEmpty(currency1.picId);
    }

    public bool HasCurrency2()
    {
        return currency2 != null && !string.IsNullOrEmpty(currency2.picId);
    }

    public bool HasLootbox()
    {
        return !string.IsNullOrEmpty(lootboxId);
    }

    /// <summary>
    /// Currency packs and the lootbox do not affect this test.
    /// </summary>
    public bool IsConsumable()
    {
        return !HasCar() && !HasUnlimitedFuel();
    }
}
