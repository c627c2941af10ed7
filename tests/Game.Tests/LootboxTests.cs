/*
 * Checks buying the cash box and claiming the timed box with the tables FreshGame sets.
 */
using UnityEngine;
using Xunit;

public class LootboxTests
{
    [Fact]
    public void ABoxTooDearChangesNothingAndABoughtOnesDropsReachTheInventory()
    {
        FreshGame.Start(cash: 400);
        PopupManager.Init();
        ShopPane shop = Resources.Load<ShopPane>("Prefabs/ShopPane");

        // 400 is short of the 500 cost, so cash and items stay unchanged.
        shop.BuyLootbox("1", false);
        Assert.Equal(400, (int) PlayerData.Cash);
        Assert.Equal(0, PlayerData.GetItemQuantity("sp_1_1_1"));

        PlayerData.AddCurrency(CurrencyType.Cash, 200);
        // 600 - 500 leaves 100, and the box's two drops give two sp_1_1_1.
        shop.BuyLootbox("1", false);
        Assert.Equal(100, (int) PlayerData.Cash);
        Assert.Equal(2, PlayerData.GetItemQuantity("sp_1_1_1"));
    }

    [Fact]
    public void ATimeBoxIsFreeAgainOnlyWhenItsCountdownHasRunOut()
    {
        FreshGame.Start();
        LootboxManager lootboxes = LootboxManager.Instance;
        int changes = 0;
        System.Action changed = () => changes++;
        // The handler is removed right after the claim, so changes counts only the claim's one
        // status change; the box then waits its 3600 s.
        LootboxManager.TimeLootboxStatusChangedEvent += changed;

        Assert.True(lootboxes.AnyTimeLootboxClaimable());
        lootboxes.MarkLootboxClaimed("0");
        LootboxManager.TimeLootboxStatusChangedEvent -= changed;

        Assert.Equal(1, changes);
        Assert.False(lootboxes.AnyTimeLootboxClaimable());
        Assert.InRange(lootboxes.GetSecondsUntilLootboxClaim("0", 1), 3599, 3600);
    }
}
