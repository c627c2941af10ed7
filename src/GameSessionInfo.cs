using UnityEngine;

/// <summary>
/// Per-session counters and a ring buffer of recent race results, used to decide when to offer
/// prompts.
/// </summary>
public class GameSessionInfo
{
	private const string PrefsKey = "SessionCount";

	public static int sessionNumber;

	public static bool askedAboutLowFuel;

	public static RaceData lastRaceData;
	public static int timesLostLastRace;
	public static bool isViewingPromotion;
	public static int winCount;
	public static int totalWinCount;
	public static int totalLoseCount;
	public static int totalGameCount;
	public static int gameBalance;
	public static int gamesWonInRow;
	public static int gamesLostInRow;

	private static int lastRaceIndex;

	/// <summary>
	/// Ring buffer of the last ten results; null means no race recorded in that slot yet.
	/// </summary>
	public static bool?[] lastRaceStates = new bool?[10];

	public static int resultsOfferShownTimes;
	public static int resultsOfferClicks;
	public static bool resultsOfferIAPClicked;

	public static bool manuallyEnteredIntoStarter;

	public static int iapsBought;

	public static int mainPaneShowCount;


	public static void Init()
	{
		Load();
		// The counter starts at 0 when nothing is saved, so the first launch becomes session 1,
		// which IsFirst relies on.
		sessionNumber++;
		Save();
	}

	public static void RaceCompleted(RaceData raceData, bool playerWon)
	{
		if(playerWon)
		{
			RaceWon(raceData);
		}
		else
		{
			RaceLost(raceData);
		}
	}

	private static void RaceWon(RaceData raceData)
	{
		winCount++;
		totalWinCount++;
		ResetLostRaces();
		lastRaceStates[lastRaceIndex] = true;
		lastRaceIndex++;
		if(lastRaceIndex >= lastRaceStates.Length)
		{
			lastRaceIndex = 0;
		}
		gamesWonInRow++;
		gamesLostInRow = 0;
		gameBalance++;
	}

	private static void RaceLost(RaceData raceData)
	{
		totalLoseCount++;
		// Repeated losses on the same race raise timesLostLastRace; a different race starts the
		// count again at 1.
		if(lastRaceData == null || lastRaceData != raceData)
		{
			lastRaceData = raceData;
			timesLostLastRace = 1;
		}
		else
		{
			timesLostLastRace++;
		}

		lastRaceStates[lastRaceIndex] = false;
		lastRaceIndex++;
		if(lastRaceIndex >= lastRaceStates.Length)
		{
			lastRaceIndex = 0;
		}
		gamesWonInRow = 0;
		gamesLostInRow++;
		gameBalance--;
		// The balance never goes below 0, so a loss streak cannot build up a deficit that later
		// wins must repay.
		if(gameBalance < 0)
		{
			gameBalance = 0;
		}
	}

	/// <summary>
	/// Counts the won races among the most recent recorded races.
	/// </summary>
	/// <returns>The number of won races, or null if fewer races were recorded.</returns>
	/// <param name="itemCount">Number of races.</param>
	public static int? GetWonRaceCountIn(int itemCount)
	{
		int raceCount = 0;
		int wonRaceCount = 0;
		for(int i = 0; i < itemCount && i < lastRaceStates.Length; i++)
		{
			// Walks backward from the newest entry, wrapping around the buffer's end once.
			int checkIndex = Helper.ClampRepeat(lastRaceIndex - i - 1, 0, lastRaceStates.Length - 1);
			if(lastRaceStates[checkIndex] != null)
			{
				raceCount++;
				if(lastRaceStates[checkIndex].Value)
				{
					wonRaceCount++;
				}
			}
		}
		// Empty slots are not counted, so asking for more races than have been recorded, or more
		// than ten, returns null.
		return raceCount >= itemCount ? wonRaceCount : (int?) null;
	}

	public static bool IsFirst()
	{
		return sessionNumber == 1;
	}

	/// <summary>
	/// Determines if the last race recorded in <see cref="lastRaceStates"/> is won.
	/// </summary>
	/// <returns><c>true</c> if the last recorded race is won;
	/// otherwise, <c>false</c>.</returns>
	public static bool IsLastRaceWon()
	{
		int index = Helper.ClampRepeat(lastRaceIndex - 1, 0, lastRaceStates.Length - 1);
		// Returns false when no race has been recorded yet.
		return lastRaceStates[index] != null ? lastRaceStates[index].Value : false;
	}

	public static void ResetLostRaces()
	{
		lastRaceData = null;
		timesLostLastRace = 0;
	}

	private static void Load()
	{
		sessionNumber = PlayerPrefs.GetInt(PrefsKey);
	}


	private static void Save()
	{
		PlayerPrefs.SetInt(PrefsKey, sessionNumber);
	}
}
