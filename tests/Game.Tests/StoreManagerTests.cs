/*
 * Store purchase tests. Each one starts services and the store, waits past the restore window,
 * marks the next purchase paid, buys one item and checks its effect on player or garage data.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class StoreManagerTests
{
	public StoreManagerTests()
	{
		ServicesTestGame.Start();
		StoreManager.Create();
		// Past the restore window that follows the store's start.
		Engine.Run(1.5f);
	}

	[Fact]
	public void APaidTankExtensionMakesTheTankBigger()
	{
		StandInStore.SetNextPurchasePaid();
		StoreManager.Instance.PurchaseItem("ext_fuel");
		Assert.Equal(15, PlayerData.MaxFuel);
		Assert.False(PlayerData.UnlimitedFuel);
	}

	[Fact]
	public void APaidBossCarIsAddedToTheGarage()
	{
		StandInStore.SetNextPurchasePaid();
		StoreManager.Instance.PurchaseItem("boss_car_1");

		Assert.NotNull(CarManager.Instance.GetPlayerCar("71"));
	}
}
