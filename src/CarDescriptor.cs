using System;

/// <summary>
/// Holds all data which is important for creating a car with some settings.
/// (Cars need to be customizable by the user.)
/// </summary>
[Serializable]
public class CarDescriptor
{
    public string id;

    public UpgradeVals upgrades;
    public SubPartGroup subParts;

    public int colorId;
    public int decalColorId;

    public bool usesBoost;

    public string decalId = "1";
    /// <summary>
    /// GetDescriptor may set this to null when a car has no part groups, so compare instead of
    /// testing for empty.
    /// </summary>
    public string partGroupId = string.Empty;

    public bool IsValid()
    {
        return !string.IsNullOrEmpty(id);
    }

    /// <summary>
    /// Upgrades, sub parts and boost are ignored; only the look is compared. other must not be
    /// null.
    /// </summary>
    public bool IsSameVisually(CarDescriptor other)
    {
        return id == other.id && colorId == other.colorId && decalId == other.decalId && decalColorId == other.decalColorId &&
               partGroupId == other.partGroupId;
    }
}
