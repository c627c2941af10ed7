/*
 * Checks when AdManager allows entry and in-game interstitials by rewriting the saved profile's
 * total fuel used before each manager is created. Every test starts a services game with unlimited
 * fuel. The expected thresholds are 30 fuel for an in-game ad every third race, and 50 for entry
 * ads plus an in-game ad every second race; premium players get no entry ads.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class AdManagerTests
{
	public AdManagerTests()
	{
		ServicesTestGame.Start();
		PlayerData.SetUnlimitedFuel();
	}

	/// <summary>
	/// Starts the ads for a save in which the player has used this much fuel in all.
	/// </summary>
	private static AdManager StartAds(int fuelUsed)
	{
		// The saved profile is a ';'-separated key=value string, and only totalFuel is replaced
		// before it is loaded back.
		Dictionary<string, string> profile = Helper.ParseStringToDictionary(SaveManager.Instance.GetString("ProfileData"), ';');
		profile["totalFuel"] = fuelUsed.ToString();
		ProfileData.Load(Helper.DictionaryToString(profile, ';'));
		AdManager.Create();
		return AdManager.Instance;
	}

	private static bool InGameInterstitialAfter(AdManager ads, int races)
	{
		// Each call counts one race returned from; with zero races only the check runs, against
		// the count built up so far.
		for (int i = 0; i < races; i++)
		{
			ads.CameBackFromGame();
		}
		return ads.ShowInGameInterstitial(AdManager.ExitShowTriggerName);
	}

	[Fact]
	public void NoAdsBelowThirtyFuelUsedThenAnInGameInterstitialEveryThreeRacesButNoEntryOne()
	{
		AdManager ads = StartAds(29);
		Assert.False(ads.CanShowEntryInterstitial());
		Assert.False(InGameInterstitialAfter(ads, 3));

		// This raises fuel used from 29 to 30. The three races counted earlier already satisfy
		// every-third-race, so the next check with no new race shows an ad; after that, two races
		// are not enough and a third is.
		PlayerData.TrySpendingFuel(1);

		Assert.False(ads.CanShowEntryInterstitial());
		Assert.True(InGameInterstitialAfter(ads, 0));
		Assert.False(InGameInterstitialAfter(ads, 2));
		Assert.True(InGameInterstitialAfter(ads, 1));
	}

	[Fact]
	public void FromFiftyFuelUsedEntryAdsTooAndAnInGameInterstitialEveryTwoRaces()
	{
		AdManager ads = StartAds(50);

		Assert.True(ads.CanShowEntryInterstitial());
		Assert.True(ads.IsEntryReady());
		// The loader waits for the entry ad's dismissal.
		int dismissed = 0;
		System.Action dismiss = () => dismissed++;
		// The event is static, so the handler is removed afterwards to keep it out of later tests;
		// Engine.Run(1f) gives the shown ad time to be dismissed.
		AdManager.InterstitialDismissedEvent += dismiss;
		Assert.True(ads.TryShowEntry());
		Engine.Run(1f);
		AdManager.InterstitialDismissedEvent -= dismiss;
		Assert.Equal(1, dismissed);
		Assert.False(InGameInterstitialAfter(ads, 1));
		Assert.True(InGameInterstitialAfter(ads, 1));
	}

	[Fact]
	public void APremiumPlayerGetsNoEntryAds()
	{
		PlayerData.SetPremium();
		AdManager ads = StartAds(50);

		Assert.False(ads.CanShowEntryInterstitial());
	}
}
