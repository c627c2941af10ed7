/// <summary>
/// Game-wide switches set at start-up.
/// </summary>
public static class GameVars
{
    /// <summary>
    /// When enabled, the power that drives a car's rev counter is squeezed into the range of
    /// revPowerCompression (CarParams.GetEngineParams).
    /// </summary>
    public static bool revPowerCompressionEnabled;
    public static PowerCompressionVals revPowerCompression;
    /// <summary>
    /// Christmas look of the menus, set from the remote switch while loading.
    /// </summary>
    public static bool xmasEnabled;
}
