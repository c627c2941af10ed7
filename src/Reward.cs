using System;
using UnityEngine;

/// <summary>
/// Currencies and experience given to the player at once (PlayerData.AddReward).
/// </summary>
[Serializable]
public class Reward
{
    [SerializeField] private int cash;
    [SerializeField] private int premium;
    [SerializeField] private int versus;
    [SerializeField] private int xp;

    public int Cash { get => cash; set => cash = value; }
    public int PremiumCurrency { get => premium; set => premium = value; }
    public int VersusCurrency { get => versus; set => versus = value; }
    public int Xp { get => xp; set => xp = value; }

    public static Reward WithCurrency(CurrencyType type, int amount)
    {
        Reward reward = new Reward();
        switch (type)
        {
            case CurrencyType.Cash: reward.cash = amount; break;
            case CurrencyType.Premium: reward.premium = amount; break;
            case CurrencyType.Versus: reward.versus = amount; break;
        }
        return reward;
    }

    /// <summary>
    /// How many currencies the reward holds a non-zero amount of; experience is not a currency.
    /// </summary>
    public int GetCurrencyTypeCount()
    {
        return (cash != 0 ? 1 : 0) + (premium != 0 ? 1 : 0) + (versus != 0 ? 1 : 0);
    }

    public static Reward operator +(Reward a, Reward b)
    {
        return new Reward { cash = a.cash + b.cash, premium = a.premium + b.premium, versus = a.versus + b.versus, xp = a.xp + b.xp };
    }

    public override string ToString()
    {
        return $"[Reward: cash={cash}, premium={premium}, versus={versus}, xp={xp}]";
    }
}
