/*
 * Tracks lifetime statistics and best race times and stores them as one key-value string under the
 * profile key. BestTimePair holds quarter and half distance times, where 0 means no time yet, and
 * serializes them as two colon-separated numbers. Load must run first. It subscribes once to
 * PlayerData's currency and fuel events, so earned cash, premium and used fuel are counted
 * automatically. It then fills the fields from the save or, when none exists, resets them and
 * seeds the earned totals from PlayerData's current balances. Spending methods and RaceCompleted
 * save at once, while AddDistance, AddShifts and AddPowerBoost leave saving to a later call.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.SocialPlatforms;

using System;
using System.Globalization;

public class BestTimePair
{
	public const char SaveSeparator = ':';
	public BestTimePair()
	{
	}
	
	/// <summary>
	/// Expects "quarter:half"; an empty string leaves both at 0, while a missing separator or
	/// non-numeric part throws, which ProfileData.Load catches.
	/// </summary>
	public BestTimePair(string savedString)
	{
		if (string.IsNullOrEmpty (savedString))
			return;
		string[] values = savedString.Split( SaveSeparator );
		BestQuarterTime = int.Parse (values [0]);
		BestHalfTime = int.Parse (values [1]);
	}

	public int BestQuarterTime { get; set; }
	public bool HasBestQuarterTime { get { return BestQuarterTime > 0; } }
	public int BestHalfTime { get; set; }
	public bool HasBestHalfTime { get { return BestHalfTime > 0; } }

	public bool TrySetBest(RaceDistance distance, int time)
	{
		if (distance == RaceDistance.Quarter)
		{
			// An unset time accepts any value. Example: best 0 with time 5400 stores 5400, then
			// 5200 replaces it and 5600 does not. A distance other than quarter or half returns
			// false.
			if (time < BestQuarterTime || !HasBestQuarterTime) 
			{
				BestQuarterTime = time;
				return true;
			}
		}
		if (distance == RaceDistance.Half )
		{
			if (time < BestHalfTime || !HasBestHalfTime) 
			{
				BestHalfTime = time;
				return true;
			}
		}
		return false;
	}

	public string ToSaveString()
	{
		// Gives for example "5200:0" when only the quarter time is set.
		return BestQuarterTime.ToString() + SaveSeparator + BestHalfTime;
	}
}

public class ProfileData
{
	private const string PrefsKey = "ProfileData";
	private const int SaveVersion = 1;
	private const char SaveSeparator = ';'; // Different from best times'!

	public static BestTimePair overallBestTime = new BestTimePair();
	/// <summary>
	/// Indexed by tier minus one for tiers 1 to 5; entries are null until Load or Reset fills them,
	/// so GetSaveString and RaceCompleted need Load first.
	/// </summary>
	public static BestTimePair[] tierBestTimes = new BestTimePair[5];
	/// <summary>
	/// Keeps the event handlers from being subscribed twice when Load runs more than once.
	/// </summary>
	private static bool initialized = false;

	public static float TotalDistance { get; private set; } // In miles
	public static long TotalCash { get; private set; }
	public static long TotalPremium { get; private set; }
	public static long TotalUsedFuel { get; private set; }
	public static long TotalEarlyShifts { get; private set; }
	public static long TotalPerfectShifts { get; private set; }
	public static long TotalLateShifts { get; private set; }
	public static long TotalUsedBoosts { get; private set; }
	public static long TotalCarCash { get; private set; }
	public static long TotalCarPremium { get; private set; }
	public static long TotalCarVersus { get; private set; }
	public static long TotalUpgradeCash { get; private set; }
	public static long TotalUpgradePremium { get; private set; }

	// Initialization stuff

	private static void Init()
	{
		if (!initialized) {
			PlayerData.CurrencyAddedEvent += CurrencyAdded;
			PlayerData.FuelUsedEvent += FuelUsed;
			initialized = true;
		}
	}

	private static void InitTierTimes()
	{
		for (int i = 0; i < tierBestTimes.Length; ++i) {
			tierBestTimes [i] = new BestTimePair ();
		}
	}

	// Events calls

	private static void CurrencyAdded(CurrencyType currency, int amount)
	{
		// Versus currency passes the guard but changes no total, yet still triggers a save.
		if (amount <= 0)
			return;
		if (currency == CurrencyType.Cash) {
			AddCash (amount);
		} else if (currency == CurrencyType.Premium) {
			AddPremium (amount);
		}
		Save ();
	}

	private static void AddCash(int cash)
	{
		TotalCash += cash;
		// Each cash gain passes the new lifetime total to GameServices and AchievementManager.
		TryReportTotalCash ();
		TryReportTotalCashAchiev ();
	}
	
	private static void AddPremium(int premium)
	{
		TotalPremium += premium;
	}

	private static void TryReportTotalCash()
	{
		GameServices.TryReportTotalCash (TotalCash);
	}

	private static void TryReportTotalCashAchiev()
	{
		AchievementManager.Instance.CashEarned (TotalCash);
	}

	public static void AddDistance(RaceDistance distance)
	{
		// Any distance other than half counts as a quarter mile.
		if (distance == RaceDistance.Half)
			TotalDistance += 0.5f;
		else
			TotalDistance += 0.25f;
	}

	public static void AddShifts(int earlyShifts, int perfectShifts, int lateShifts)
	{
		TotalEarlyShifts += earlyShifts;
		TotalPerfectShifts += perfectShifts;
		TotalLateShifts += lateShifts;
	}

	public static void AddPowerBoost()
	{
		TotalUsedBoosts++;
	}

	public static bool RaceCompleted(RaceDistance distance, int time, int tier, string carId)
	{
		AddDistance (distance);

		bool overallBest = overallBestTime.TrySetBest (distance, time);
		// tier is 1-based, so tier 1 uses index 0 and a tier outside 1 to 5 throws. The three
		// checks are stored separately before being combined, so every record updates even when an
		// earlier one already set a best.
		bool tierBest = tierBestTimes [tier - 1].TrySetBest (distance, time);
		bool carBest = CarManager.Instance.GetPlayerCar (carId).TrySettingBestTime (distance, time);
		Save ();
		GameServices.TryReportTimeAndDistance (time, tier, carId, distance, TotalDistance, overallBest);
		return overallBest || tierBest || carBest;
	}

	public static void RaceWonWithCar( string carId )
	{
		// Only this car id triggers the achievement call; other ids do nothing.
		if (carId.Equals ("51")) {
			AchievementManager.Instance.HyperionRaceWon();
		}
	}

	// We subscribe to this event
	private static void FuelUsed(int units)
	{
		// Counts units from FuelUsedEvent, which fires even with unlimited fuel.
		TotalUsedFuel += units;
		Save ();
	}

	public static void AddCarCashSpent( int cash )
	{
		TotalCarCash += cash;
		Save ();
	}

	public static void AddCarPremiumSpent( int premium )
	{
		TotalCarPremium += premium;
		Save ();
	}

	public static void AddCarVersusSpent( int versus )
	{
		TotalCarVersus += versus;
		Save ();
	}

	public static void AddUpgradeCashSpent( int cash )
	{
		TotalUpgradeCash += cash;
		Save ();
	}

	public static void AddUpgradePremiumSpent( int premium )
	{
		TotalUpgradePremium += premium;
		Save ();
	}
	
	public static void Save()
	{
		SaveManager.Instance.SetString (PrefsKey, GetSaveString() );
	}
	
	public static string GetSaveString()
	{
		// Best times become "q:h" values inside this semicolon-separated string, which is why the
		// two separators must differ; tier keys run tierBest1 to tierBest5.
		Dictionary<string, string> contents = new Dictionary<string, string> ();
		contents.Add ("version", SaveVersion.ToString ());
		// Invariant culture keeps the decimal point the same across device locales, and Load
		// parses with the same culture.
		contents.Add ("totalDist", TotalDistance.ToString (CultureInfo.InvariantCulture));
		contents.Add ("totalCash", TotalCash.ToString ());
		contents.Add ("totalPremium", TotalPremium.ToString ());
		contents.Add ("bestOverall", overallBestTime.ToSaveString ());
		for (int i = 0; i < tierBestTimes.Length; ++i) {
			contents.Add( "tierBest" + (i + 1), tierBestTimes[i].ToSaveString() );
		}
		contents.Add ("totalFuel", TotalUsedFuel.ToString ());
		contents.Add ("totalEarly", TotalEarlyShifts.ToString ());
		contents.Add ("totalPerfects", TotalPerfectShifts.ToString ());
		contents.Add ("totalLates", TotalLateShifts.ToString ());
		contents.Add ("totalBoosts", TotalUsedBoosts.ToString ());
		contents.Add ("totalCarCash", TotalCarCash.ToString ());
		contents.Add ("totalCarPremium", TotalCarPremium.ToString ());
		contents.Add ("totalCarVersus", TotalCarVersus.ToString ());
		contents.Add ("totalUpgradeCash", TotalUpgradeCash.ToString ());
		contents.Add ("totalUpgradePremium", TotalUpgradePremium.ToString ());

		return Helper.DictionaryToString(contents, SaveSeparator );
	}
	
	private static void Reset()
	{
		TotalDistance = 0;
		TotalCash = TotalPremium = TotalUsedFuel = TotalEarlyShifts = TotalPerfectShifts = TotalLateShifts = TotalUsedBoosts = 0;
		TotalCarCash = TotalCarPremium = TotalCarVersus = TotalUpgradeCash = TotalUpgradePremium = 0;
		overallBestTime = new BestTimePair();
		InitTierTimes(); // Any code that can not be covered by the Load method should go here
		// Seeds the earned totals with the current balances, so PlayerData should already be
		// loaded; AddCash also reports this total onward.
		AddCash(PlayerData.Cash);
		AddPremium(PlayerData.PremiumCurrency);
		Save();
	}

	public static void Load()
	{
		string save = SaveManager.Instance.GetString (PrefsKey);
		Load (save);
	}

	public static void Load( string savedString )
	{
		// Init runs on every path, so event counting starts even for a new or unreadable profile.
		Init ();
		if (!string.IsNullOrEmpty (savedString)) {
			// Version 1 should be read here
			try {
				Dictionary<string, string> contents = Helper.ParseStringToDictionary (savedString, SaveSeparator);
				TotalDistance = float.Parse (contents ["totalDist"], CultureInfo.InvariantCulture);
				TotalCash = long.Parse (contents ["totalCash"]);
				TotalPremium = long.Parse (contents ["totalPremium"]);
				overallBestTime = new BestTimePair (contents ["bestOverall"]);
				for (int j = 0; j < tierBestTimes.Length; ++j) {
					tierBestTimes [j] = new BestTimePair (contents ["tierBest" + (j + 1)]);
				}
				if( contents.ContainsKey("totalFuel") )
					TotalUsedFuel = long.Parse( contents["totalFuel"] );

				if( contents.ContainsKey("totalEarly") )
					TotalEarlyShifts = long.Parse( contents["totalEarly"] );
				if( contents.ContainsKey("totalPerfects") )
					TotalPerfectShifts = long.Parse( contents["totalPerfects"] );
				if( contents.ContainsKey("totalLates") )
					TotalLateShifts = long.Parse( contents["totalLates"] );

				if( contents.ContainsKey("totalBoosts") )
					TotalUsedBoosts = long.Parse( contents["totalBoosts"] );

				if( contents.ContainsKey("totalCarCash") )
					TotalCarCash = long.Parse( contents["totalCarCash"] );

				if( contents.ContainsKey("totalCarPremium") )
					TotalCarPremium = long.Parse( contents["totalCarPremium"] );

				if( contents.ContainsKey("totalCarVersus") )
					TotalCarVersus = long.Parse( contents["totalCarVersus"] );

				if( contents.ContainsKey("totalUpgradeCash") )
					TotalUpgradeCash = long.Parse( contents["totalUpgradeCash"] );

				if( contents.ContainsKey("totalUpgradePremium") )
					TotalUpgradePremium = long.Parse( contents["totalUpgradePremium"] );

			} catch (Exception) {
				// After a failure the tier times are replaced with empty pairs so none stays null;
				// values parsed before the failure are kept.
				InitTierTimes ();
			}
		} else {
			// With no save yet, Reset fills defaults and writes them at once.
			Reset ();
		}
	}
}
