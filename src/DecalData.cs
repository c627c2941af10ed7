using System;

/// <summary>
/// Decal catalogue entry, looked up by id; id "1" is the fallback decal.
/// </summary>
[Serializable]
public class DecalData
{
    public string id;
}
