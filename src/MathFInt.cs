/// <summary>
/// Mathf's helpers for FInt.
/// </summary>
public static class MathFInt
{
    public static FInt Lerp(FInt from, FInt to, FInt t)
    {
        return from + (to - from) * t;
    }

    /// <summary>
    /// Where value lies between min and max, as 0 to 1; values outside give the nearer end.
    /// </summary>
    public static FInt ClampedILerp(FInt value, FInt min, FInt max)
    {
        return Clamp((value - min) / (max - min), FInt.ZeroF, FInt.OneF);
    }

    public static FInt Clamp(FInt value, FInt min, FInt max)
    {
        return value < min ? min : (value > max ? max : value);
    }

    public static FInt Min(FInt a, FInt b)
    {
        return a < b ? a : b;
    }
}
