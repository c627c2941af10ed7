using System.Collections.Generic;

/// <summary>
/// Amounts written with their currency's sprite tag, for TMProFontLabel, e.g. "[cash] 12,500".
/// </summary>
public static class CurrencyText
{
    public static string Format(CurrencyType currency, int amount)
    {
        return MenuSprites.Instance.GetCurrencyTextTag(currency, 0) + " " + amount.ToString("n0", FormatHelper.numberFormatter);
    }

    public static string Format(Reward reward)
    {
        return Format(reward.Cash, reward.PremiumCurrency, reward.VersusCurrency);
    }

    public static string Format(Price price)
    {
        return Format(price.Cash, price.PremiumCurrency, price.VersusCurrency);
    }

    /// <summary>
    /// Each currency with an amount, in a row; no amount at all reads as no cash.
    /// </summary>
    private static string Format(int cash, int premium, int versus)
    {
        List<string> amounts = new List<string>();
        if (cash != 0)
        {
            amounts.Add(Format(CurrencyType.Cash, cash));
        }
        if (premium != 0)
        {
            amounts.Add(Format(CurrencyType.Premium, premium));
        }
        if (versus != 0)
        {
            amounts.Add(Format(CurrencyType.Versus, versus));
        }
        return amounts.Count > 0 ? string.Join("  ", amounts.ToArray()) : Format(CurrencyType.Cash, 0);
    }
}
