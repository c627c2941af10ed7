/*
 * Keeps race progression: the tier list, the highest unlocked tier, pending tier demos and three
 * completion counters. Instance creates it on first use, and Create runs Init. Init runs Setup,
 * which pulls tiers and difficulty thresholds from GameData, before Load, which restores saved
 * progress into those tiers. RaceFinished is the main path: it notifies listeners, advances the
 * tutorial, updates session stats and counters, hands the result to the versus manager or the
 * race's tier, and saves. Progress is stored as one separator-joined string, which LoadFromString
 * reads back by position.
 */
using System;
using System.Text;
using UnityEngine;

public class RaceManager : MonoBehaviour {

	private static RaceManager instance;

	/// <summary>
	/// Keys under which SaveManager stores the progress string and the three counters.
	/// </summary>
	const string PrefsKey = "RM";
	const string TotalRacesPrefsKey = "totalraces";
	const string TotalStreetRacesPrefsKey = "totalstreetraces";
	const string TotalModifiedRacesPrefsKey = "totalmodifiedraces";
	const char SaveSeparator = ';';
	/// <summary>
	/// Written as the first field, but LoadFromString starts reading at field 1 and never checks
	/// it.
	/// </summary>
	const int SaveVersion = 1;
	#region header properties
	/// <summary>
	/// Create also runs Init, so the first access sets up tiers and loads saved progress before
	/// returning.
	/// </summary>
	public static RaceManager Instance {
		get {
			if (instance == null) {
				Create ();
			}

			return instance;
		}
	}

	public int UnlockedTier {
		get;
		set;
	}

	/// <summary>
	/// Keeps the value within 1 to 5: an UnlockedTier of 6 gives 5, and 0 gives 1.
	/// </summary>
	public int ClampedUnlockedTier {
		get {
			return Mathf.Clamp (UnlockedTier, 1, 5);
		}
	}

	public int TotalRacesCompleted {
		get;
		private set;
	}
	public int TotalStreetRacesCompleted {
		get;
		private set;
	}
	public int TotalModifiedRacesCompleted {
		get;
		private set;
	}
	#endregion header properties

	public RaceTier[] tiers;
	public string[] opponentNames = { "Nameless" };
	public bool debugUnlockRaces = false;

	/// <summary>
	/// One flag per tier from tier 2 upward: index 0 is tier 2 and index 3 is tier 5.
	/// </summary>
	public bool[] pendingTierDemos = new bool[4];

	/// <summary>
	/// Setup replaces this with GameData's array, which CalcRelativeDifficultyByTime indexes by
	/// tier - 1.
	/// </summary>
	public DifficultyThresholdGroup[] difficultyThresholds = new DifficultyThresholdGroup[1] { new DifficultyThresholdGroup(1, 500, 250, 0) };

	public static void Create () {
		instance = CreationHelper.SpawnScriptInstance<RaceManager> (PersistentAnchor.Get ());
		instance.Init ();
	}

	public void Init () {
		Setup ();
		Load ();
	}

	/// <summary>
	/// Both events start with an empty handler, so they can be raised without a null check when
	/// nobody subscribes.
	/// </summary>
	public static event Action<RaceData, bool> RaceWillCompleteEvent = delegate (RaceData race, bool won) { };
	public static event Action<RaceData, bool> RaceCompletedEvent = delegate (RaceData race, bool won) { };

	/// <summary>
	/// Must run before Load, because LoadFromString writes into the tiers set here.
	/// </summary>
	void Setup () {
		GameData gameData = GameData.instance;
		this.tiers = gameData.raceTiers;

		for (int i = 0, n = this.tiers.Length; i < n; i++) {
			this.tiers[i].Setup (i + 1); //Tier index starts at 1
		}

		// Daily races come from the first tier only.
		DailyManager.Instance.Setup (this.tiers[0].dailyRaceGroup.races);

		this.difficultyThresholds = gameData.difficultyThresholds;
    }

	/// <summary>
	/// Any value is stored and saved. Values up to 5 also queue a demo and may fetch multiplayer
	/// data, and values up to 6 are reported to PromotionManager.
	/// </summary>
	public void UnlockTier (int tier) {
		UnlockedTier = tier;
		if (tier <= 5) {
			this.SetDemoForTier (tier);

			if (MultiplayerController.CanUseMultiplayer ()) {
				MultiplayerController.GetAllDataForTier (false, false);
			}
		}
		if (tier <= 6) {
			PromotionManager.Instance.MarkTierUnlocked (tier);
		}
		Save ();
	}

	/// <summary>
	/// Tier numbers are 1-based here, so tier 1 maps to index 0.
	/// </summary>
	public RaceTier GetTierData (int tier) {
		return this.tiers[tier - 1];
	}

	public RaceTier[] GetTierDatas () {
		return this.tiers;
	}

	public int TierCount {
		get {
			return this.tiers.Length;
		}
	}

	public void RaceForfeited (RaceData race) {
		RaceFinished (race, false, false); //forfeiting is treated as losing, without counting the race
	}

	/// <summary>
	/// Listeners get RaceWillCompleteEvent before any state changes and RaceCompletedEvent after
	/// the save.
	/// </summary>
	public void RaceFinished (RaceData race, bool hasWon, bool doesRaceCount = true) {
		RaceWillCompleteEvent (race, hasWon);

		// Some tutorial steps fire on any finished race, while others only when the race has the
		// matching variant.
		if (!TutorialManager.Instance.IsDone ()) {
			switch (TutorialManager.Instance.Step) {
			case TutorialStep.SoloRace:
				TutorialManager.Instance.TutorialEventCompleted (TutorialEvent.SoloRaceFinished);
				break;
			case TutorialStep.InitialOpponentRace:
			case TutorialStep.InitialOpponentRaceLost:
				TutorialManager.Instance.TutorialEventCompleted (hasWon ? TutorialEvent.FirstRaceFinishedWin : TutorialEvent.FirstRaceFinishedLoss);
				break;
			case TutorialStep.ZoneRace:
			case TutorialStep.ZoneRaceExplained:
			case TutorialStep.ZoneRaceStarted:
				if (race.Variant == RaceVariant.Zone) {
					TutorialManager.Instance.TutorialEventCompleted (hasWon ? TutorialEvent.ZoneRaceWon : TutorialEvent.ZoneRaceLost);
				}
				break;
			case TutorialStep.BossRace:
			case TutorialStep.BossRaceExplained:
				if (race.Variant == RaceVariant.Boss) {
					TutorialManager.Instance.TutorialEventCompleted (hasWon ? TutorialEvent.BossRaceWon : TutorialEvent.BossRaceLost);
				}
				break;
			case TutorialStep.InfluenceRace:
			case TutorialStep.InfluenceRaceExplained:
				if (race.Variant == RaceVariant.Influence) {
					TutorialManager.Instance.TutorialEventCompleted (hasWon ? TutorialEvent.InfluenceRaceWon : TutorialEvent.InfluenceRaceLost);
				}
				break;
			case TutorialStep.ZeroRacesAfterRanking:
			case TutorialStep.OneRaceAfterRanking:
			case TutorialStep.TwoRacesAfterRanking:
				TutorialManager.Instance.TutorialEventCompleted (TutorialEvent.FinishedRaceAfterRanking);
				break;
			case TutorialStep.DailyRace:
			case TutorialStep.DailyRaceExplained:
				if (race.Variant == RaceVariant.Daily) {
					TutorialManager.Instance.TutorialEventCompleted (TutorialEvent.DailyRaceFinished);
				}
				break;
			}

			// Once the boss race step is done, every loss also reports LostARace, on top of any
			// step event above.
			if (TutorialManager.Instance.StepIsDone (TutorialStep.BossRace) && !hasWon) {
				TutorialManager.Instance.TutorialEventCompleted (TutorialEvent.LostARace);
			}
		}

		GameSessionInfo.RaceCompleted (race, hasWon);

		// Forfeits pass false, so they are left out of the total but still reach the tier as a
		// loss.
		if (doesRaceCount)
			TotalRacesCompleted++;

		// Versus results go to VersusManager, and tutorial races skip tier handling. Neither saves
		// here.
		if (race.Variant == RaceVariant.Versus) {
			VersusManager.Instance.RaceFinished ((VersusRaceData)race, hasWon);
		} else if (race.Variant != RaceVariant.Tutorial) {
			this.tiers[race.Tier - 1].RaceFinished (race.Variant, hasWon);

			if (race.Variant == RaceVariant.Master) {
				bool allWon = true;

				// Checks the master groups of the first five tiers, so at least five tiers must
				// exist.
				for (int i = 0; i < 5; i++) {
					if (!this.tiers[i].masterRaceGroup.IsCompleted ()) {
						allWon = false;
					}
				}

				if (allWon) {
					AchievementManager.Instance.AllMasterRacesWon ();
				}
			} else if (race.Variant == RaceVariant.Daily && DailyManager.Instance.AreAllWon ()) {
				AchievementManager.Instance.AllDailyRacesWon ();
			} else if (race.Variant == RaceVariant.Boss && race.Tier == 1) {
				PromotionManager.Instance.FirstBossRaced ();
			} else if (race.Variant == RaceVariant.Zone) {
				TotalStreetRacesCompleted++;
			} else if (race.Variant == RaceVariant.Limited) {
				TotalModifiedRacesCompleted++;
			}

			Save ();
		}

		RaceCompletedEvent (race, hasWon);
	}

	public bool IsModifiedUnlocked () {
		return this.UnlockedTier > 2;
	}
	public bool IsLimitedUnlocked () {
		return this.UnlockedTier > 1;
	}

	public BossRaceGroup GetBossGroup (int tier) {
		return tiers[tier].bossRaceGroup;
	}

	public DailyRaceGroup GetDailyRaceGroup (int tier) {
		return tiers[0].dailyRaceGroup;
	}

	/// <summary>
	/// Tier 2 maps to index 0, and tiers below 2 have no demo. For example, UnlockTier(3) sets
	/// pendingTierDemos[1].
	/// </summary>
	public void SetDemoForTier (int tier) {
		if (tier - 2 >= 0) {
			this.pendingTierDemos[tier - 2] = true;
		}
	}

	public void ShownDemoForTier (int tier) {
		if (tier - 2 >= 0) {
			this.pendingTierDemos[tier - 2] = false;
		}
		Save ();
	}

	/// <summary>
	/// Flags {false, true, true, false} give 3, the first set flag plus 2. It returns null when no
	/// flag is set.
	/// </summary>
	public int? GetLowestPendingDemoTier () {
		int? lowestTier = null;

		for (int i = 0, n = pendingTierDemos.Length; i < n; i++) {
			if (pendingTierDemos[i]) {
				lowestTier = i + 2;
				break;
			}
		}

		return lowestTier;
	}

	/// <summary>
	/// A positive margin means the player was faster than the race time. The margin is compared
	/// with the easy, challenging and hard thresholds in turn, and the first one it exceeds decides
	/// the result. A margin equal to a threshold falls to the next harder level.
	/// </summary>
	public RaceDifficulty CalcRelativeDifficultyByTime (int tier, int raceTime, int playerTime) {
		int margin = raceTime - playerTime;
		if (margin > difficultyThresholds[tier - 1].easyTime)
			return RaceDifficulty.Easy;
		if (margin > difficultyThresholds[tier - 1].challengingTime)
			return RaceDifficulty.Challenging;
		if (margin > difficultyThresholds[tier - 1].hardTime)
			return RaceDifficulty.Difficult;
		return RaceDifficulty.Impossible;
	}

	/// <summary>
	/// The boss index is zero-based but shown one-based: tier 2, boss 0, race 3 gives "boss_2_1_3".
	/// </summary>
	public string GetBossAnalyticsId (int tier, int boss, int race) {
		return "boss_" + tier + "_" + (boss + 1) + "_" + race;
	}

	/// <summary>
	/// Walks from the clamped unlocked tier down to tier 1 and stops at the first boss group with
	/// progress. The race number is that boss's current step plus one. Returns null when no tier
	/// has boss progress.
	/// </summary>
	public string GetLastBossAnalyticsId () {
		for (int t = this.ClampedUnlockedTier; t > 0; t--) {
			BossRaceGroup bossGroup = this.tiers[t - 1].bossRaceGroup;
			if (bossGroup.CurrentTotalStep > 0) {
				BossCompletion bossCompletion = bossGroup.GetLastBossCompletion();
				return GetBossAnalyticsId(t, bossGroup.LastBoss, bossCompletion.currentStep + 1);
			}
		}

		return null;
	}

	public void RefreshNamesForLang (string langId) {
		foreach (RaceTier tier in this.tiers) {
			tier.influenceRaceGroup.RefreshNames (langId);
		}
	}

	#region save

	/// <summary>
	/// The total race count is also written to PlayerPrefs under a separate key, and PlayerPrefs is
	/// flushed right away.
	/// </summary>
	public void Save () {
		SaveManager.Instance.SetString (PrefsKey, GetSaveString ());
		SaveManager.Instance.SetString (TotalRacesPrefsKey, TotalRacesCompleted.ToString ());
		PlayerPrefs.SetString ("TMP_PROGRESS", TotalRacesCompleted.ToString ());
		PlayerPrefs.Save ();
		SaveManager.Instance.SetString(TotalStreetRacesPrefsKey, TotalStreetRacesCompleted.ToString ());
		SaveManager.Instance.SetString(TotalModifiedRacesPrefsKey, TotalModifiedRacesCompleted.ToString ());
	}

	/// <summary>
	/// With unlocked tier 3 and two tiers saving "A" and "B", this builds "1;3;A;B". RemoveLast
	/// runs after the loop, whose last append is a separator.
	/// </summary>
	string GetSaveString () {
		StringBuilder sb = new StringBuilder ();

		sb.Append (SaveVersion).Append (SaveSeparator);
		sb.Append (this.UnlockedTier).Append (SaveSeparator);

		for (int i = 0, n = this.tiers.Length; i < n; i++) {
			sb.Append (this.tiers [i].GetSaveString()).Append (SaveSeparator);
		}

		sb.RemoveLast ();

		return sb.ToString ();
	}

	public void Load () {
		string loaded = SaveManager.Instance.GetString (PrefsKey);

		LoadFromString (loaded);

		int total = 0;
		// A missing or unreadable counter falls back to 0.
		this.TotalRacesCompleted = int.TryParse (SaveManager.Instance.GetString (TotalRacesPrefsKey), out total) ? total : 0;
		this.TotalStreetRacesCompleted = int.TryParse (SaveManager.Instance.GetString (TotalStreetRacesPrefsKey), out total) ? total : 0;
		this.TotalModifiedRacesCompleted = int.TryParse (SaveManager.Instance.GetString (TotalModifiedRacesPrefsKey), out total) ? total : 0;
	}

	/// <summary>
	/// A missing or empty string starts fresh at tier 1. Otherwise field 1 is the unlocked tier,
	/// and each later field loads the next tier in order. int.Parse throws if field 1 is not a
	/// number.
	/// </summary>
	void LoadFromString (string loadedString) {
		if (!string.IsNullOrEmpty (loadedString)) {
			string[] subs = loadedString.Split (SaveSeparator);

			UnlockedTier = int.Parse (subs [1]);
			for (int i = 2, n = subs.Length; i < n; i++) {
				this.tiers [i - 2].Load (subs [i]);
			}
		} else {
			this.UnlockedTier = 1;
		}
	}

	#endregion save

	#region class functions

	public static string GetTag () { //The class name in square brackets
		return "[RaceManager] ";
	}

	#endregion class functions
}
