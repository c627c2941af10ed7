using System.IO;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class StoreManagerTests
{
	private string purchased;

	public StoreManagerTests()
	{
		ServicesTestGame.Start();
		MonoSingleton<StoreManager>.Create();
		// Past the restore window that follows the store's start.
		Engine.Run(1.5f);
		StoreManager.ItemPurchasedEvent += (id, value) => purchased = id;
	}

	[Fact]
	public void AnUnpaidPurchaseLeavesTheWalletAsItWasAndReportsTheFailure()
	{
		int cash = PlayerData.Cash;
		var log = new StringWriter();
		var error = System.Console.Error;
		System.Console.SetError(log);
		try
		{
			MonoSingleton<StoreManager>.Instance.PurchaseItem("cash_2");
		}
		finally
		{
			System.Console.SetError(error);
		}

		Assert.Contains("cash_2 not paid", log.ToString());
		Assert.Equal(cash, (int)PlayerData.Cash);
		Assert.Null(purchased);
		Assert.False(PlayerData.IsPremium());
		Assert.Equal(0f, StoreManager.totalPurchasedCost);
	}

	[Fact]
	public void APaidPurchaseGivesItsRewardAndMakesThePlayerPremium()
	{
		int cash = PlayerData.Cash;

		StandInStore.SetNextPurchasePaid();
		MonoSingleton<StoreManager>.Instance.PurchaseItem("cash_2");

		Assert.Equal(cash + 55000, (int)PlayerData.Cash);
		Assert.Equal("cash_2", purchased);
		Assert.True(PlayerData.IsPremium());
		Assert.Equal(4.99f, StoreManager.totalPurchasedCost, 3);
	}

	[Fact]
	public void PaidFuelItemsExtendTheTankAndMakeFuelUnlimited()
	{
		StandInStore.SetNextPurchasePaid();
		MonoSingleton<StoreManager>.Instance.PurchaseItem("ext_fuel");
		Assert.Equal(15, PlayerData.MaxFuel);
		Assert.False(PlayerData.UnlimitedFuel);

		StandInStore.SetNextPurchasePaid();
		MonoSingleton<StoreManager>.Instance.PurchaseItem("unlimited_fuel");
		Assert.True(PlayerData.UnlimitedFuel);
	}

	[Fact]
	public void APaidBossCarIsAddedToTheGarage()
	{
		StandInStore.SetNextPurchasePaid();
		MonoSingleton<StoreManager>.Instance.PurchaseItem("boss_car_1");

		Assert.NotNull(CarManager.Instance.GetPlayerCar("71"));
	}
}
