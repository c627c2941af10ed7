using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Fixed-point number with 12 fractional bits, so the race simulation gives the same result on
/// every device. Integers convert to it implicitly; whole values range up to about ±524287.
/// </summary>
[Serializable]
public struct FInt : IEquatable<FInt>
{
    private const int Shift = 12;
    private const int OneRaw = 1 << Shift;

    [SerializeField] private int rawValue;

    public static readonly FInt ZeroF = FromRaw(0);
    public static readonly FInt OneF = FromRaw(OneRaw);

    private static FInt FromRaw(int raw)
    {
        FInt result;
        result.rawValue = raw;
        return result;
    }

    /// <summary>
    /// Reads "12", "-0.5" or "0,25"; the value is rounded to the nearest step of 1/4096.
    /// </summary>
    public static bool TryParse(string text, out FInt result)
    {
        result = ZeroF;
        decimal parsed;
        if (string.IsNullOrEmpty(text) ||
            !decimal.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out parsed) ||
            Math.Abs(parsed) >= int.MaxValue / OneRaw)
        {
            return false;
        }
        result = FromRaw((int) Math.Round(parsed * OneRaw));
        return true;
    }

    /// <summary>
    /// Drops the fraction toward zero, as a cast from float does: 2.9 gives 2, -2.9 gives -2.
    /// </summary>
    public int ToInt()
    {
        return rawValue / OneRaw;
    }

    public static implicit operator FInt(int value)
    {
        return FromRaw(value << Shift);
    }

    public static FInt operator +(FInt a, FInt b)
    {
        return FromRaw(a.rawValue + b.rawValue);
    }

    public static FInt operator -(FInt a, FInt b)
    {
        return FromRaw(a.rawValue - b.rawValue);
    }

    public static FInt operator -(FInt a)
    {
        return FromRaw(-a.rawValue);
    }

    public static FInt operator *(FInt a, FInt b)
    {
        return FromRaw((int) (((long) a.rawValue * b.rawValue) >> Shift));
    }

    public static FInt operator /(FInt a, FInt b)
    {
        return FromRaw((int) (((long) a.rawValue << Shift) / b.rawValue));
    }

    public static bool operator ==(FInt a, FInt b) => a.rawValue == b.rawValue;
    public static bool operator !=(FInt a, FInt b) => a.rawValue != b.rawValue;
    public static bool operator <(FInt a, FInt b) => a.rawValue < b.rawValue;
    public static bool operator >(FInt a, FInt b) => a.rawValue > b.rawValue;
    public static bool operator <=(FInt a, FInt b) => a.rawValue <= b.rawValue;
    public static bool operator >=(FInt a, FInt b) => a.rawValue >= b.rawValue;

    public bool Equals(FInt other)
    {
        return rawValue == other.rawValue;
    }

    public override bool Equals(object obj)
    {
        return obj is FInt other && rawValue == other.rawValue;
    }

    public override int GetHashCode()
    {
        return rawValue;
    }

    public override string ToString()
    {
        return ((decimal) rawValue / OneRaw).ToString(CultureInfo.InvariantCulture);
    }
}
