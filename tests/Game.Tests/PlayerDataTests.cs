/*
 * Checks that a price is paid from every currency or from none, and that a reward adds each
 * currency and XP while the added event reports only gains. StartWith points the prefs at a new
 * temp file and resets the engine. It then installs a GameData holding only the starting amounts
 * before PlayerData.Reset, so balances start at the given cash, premium and versus values.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class PlayerDataTests
{
	static void StartWith(int cash, int premium, int versus)
	{
		Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", Path.Combine(Path.GetTempPath(), "player-" + Guid.NewGuid().ToString("N") + ".json"));
		Engine.Reset();
		GameData.instance = new GameData { startingCurrency = new StartingCurrencyData { cashAmount = cash, premiumAmount = premium, versusAmount = versus } };
		PlayerData.Reset();
	}

	[Fact]
	public void APriceIsPaidInEveryCurrencyOrNotAtAll()
	{
		StartWith(1000, 20, 50);

		// 30 premium is asked and only 20 held, so the whole price fails and cash stays 1000, even
		// though the 500 cash alone was affordable.
		Assert.False(PlayerData.TrySpendingResources(new Price { Cash = 500, PremiumCurrency = 30 }));
		Assert.Equal(1000, (int) PlayerData.Cash);
		Assert.Equal(20, (int) PlayerData.PremiumCurrency);

		// The price matches the held premium and versus exactly, so both reach 0 and cash drops
		// 1000 - 500 = 500.
		Assert.True(PlayerData.TrySpendingResources(new Price { Cash = 500, PremiumCurrency = 20, VersusCurrency = 50 }));
		Assert.Equal(500, (int) PlayerData.Cash);
		Assert.Equal(0, (int) PlayerData.PremiumCurrency);
		Assert.Equal(0, (int) PlayerData.VersusCurrency);
	}

	[Fact]
	public void ARewardAddsEachCurrencyAndOnlyGainsAreAnnounced()
	{
		StartWith(1000, 20, 0);
		int announced = 0;
		EventExtensions.EventDelegate<CurrencyType, int> listener = (type, amount) => announced += amount;
		PlayerData.CurrencyAddedEvent += listener;
		try
		{
			// The -5 premium lowers 20 to 15 but is not announced, and XP is not announced either,
			// so the listener sums 300 + 40 = 340.
			PlayerData.AddReward(new Reward { Cash = 300, PremiumCurrency = -5, VersusCurrency = 40, Xp = 15 });
		}
		finally
		{
			PlayerData.CurrencyAddedEvent -= listener;
		}

		Assert.Equal(1300, (int) PlayerData.Cash);
		Assert.Equal(15, (int) PlayerData.PremiumCurrency);
		Assert.Equal(40, (int) PlayerData.VersusCurrency);
		Assert.Equal(15, (int) PlayerData.Xp);
		Assert.Equal(340, announced);
	}
}
