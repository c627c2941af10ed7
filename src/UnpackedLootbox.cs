using System.Collections.Generic;

/// <summary>
/// What one opened lootbox gave.
/// </summary>
public class UnpackedLootbox
{
    public string lootboxId;
    public List<LootboxData.Drop> allDrops = new List<LootboxData.Drop>();
}
