using System;

/// <summary>
/// The reward of one day of the daily login rewards: currencies, and items put in the inventory.
/// </summary>
[Serializable]
public class DailyRewardData
{
    public Reward reward = new Reward();
    public string itemId;
    public int itemQuantity;
}
