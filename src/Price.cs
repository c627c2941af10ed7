using System;
using UnityEngine;

/// <summary>
/// What something costs in each currency; a currency left at 0 is not asked for.
/// </summary>
[Serializable]
public class Price
{
    [SerializeField] private int cash;
    [SerializeField] private int premium;
    [SerializeField] private int versus;

    public int Cash { get => cash; set => cash = value; }
    public int PremiumCurrency { get => premium; set => premium = value; }
    public int VersusCurrency { get => versus; set => versus = value; }

    public int GetCurrency(CurrencyType type)
    {
        switch (type)
        {
            case CurrencyType.Cash: return cash;
            case CurrencyType.Premium: return premium;
            case CurrencyType.Versus: return versus;
            default: return 0;
        }
    }

    public bool HasCashPrice()
    {
        return cash > 0;
    }

    /// <summary>
    /// True when the given currency is asked for and no other is.
    /// </summary>
    public bool HasOnlyCurrency(CurrencyType type)
    {
        return GetCurrency(type) > 0 && cash + premium + versus == GetCurrency(type);
    }

    public override string ToString()
    {
        return $"[Price: cash={cash}, premium={premium}, versus={versus}]";
    }
}
