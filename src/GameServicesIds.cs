/*
 * Static lookup tables turn AchievID and LeaderboardID values into the string ids passed to the
 * game-services backend. Both dictionaries are built once, when the class is first used, and other
 * code reads them by enum key.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GameServicesIds
{
	/// <summary>
	/// The collection initializer calls Add for each pair, so a repeated key would throw during
	/// type initialization and make the class unusable. Repeated values are allowed, which is why
	/// several keys can share "empty_id". Looking up an enum value that isn't listed here with the
	/// indexer throws KeyNotFoundException, so TryGetValue is the way to probe. readonly only stops
	/// the field from being reassigned; entries can still be added or changed at run time.
	/// </summary>
	public static readonly Dictionary<AchievID, string> achievIDMap = new Dictionary<AchievID, string>()
	{
		{ AchievID.ExampleAchieve, "empty_id" },
		{ AchievID.ShiftingMaster, "ACHIEVEMENT_ID_01" },
		{ AchievID.StartingMaster, "ACHIEVEMENT_ID_02" },
		{ AchievID.IKnowHowToShift, "ACHIEVEMENT_ID_03" },
		{ AchievID.IKnowHowToStart, "ACHIEVEMENT_ID_04" },
		{ AchievID.LuckyDriver, "ACHIEVEMENT_ID_05" },
		{ AchievID.SkilledDriver, "ACHIEVEMENT_ID_06" },
		{ AchievID.MasterDriver, "ACHIEVEMENT_ID_07" },
		{ AchievID.SerialWinner, "ACHIEVEMENT_ID_08" },
		{ AchievID.ThisIsYourDay, "ACHIEVEMENT_ID_09" },
		{ AchievID.LoyalCustomer, "ACHIEVEMENT_ID_10" },
		{ AchievID.CarCollector, "ACHIEVEMENT_ID_11" },
		{ AchievID.ShoppingManiac, "ACHIEVEMENT_ID_12" },
		{ AchievID.UpgradesManiac, "ACHIEVEMENT_ID_13" },
		{ AchievID.DocksBossBattlesCompleted, "ACHIEVEMENT_ID_14" },
		{ AchievID.DocksAllRacesCompleted, "ACHIEVEMENT_ID_15" },
		{ AchievID.SuburbsBossBattlesCompleted, "ACHIEVEMENT_ID_16" },
		{ AchievID.SuburbsAllRacesCompleted, "ACHIEVEMENT_ID_17" },
		{ AchievID.HighwayBossBattlesCompleted, "ACHIEVEMENT_ID_18" },
		{ AchievID.HighwayAllRacesCompleted, "ACHIEVEMENT_ID_19" },
		{ AchievID.LittleAsiaBossBattlesCompleted, "ACHIEVEMENT_ID_20" },
		{ AchievID.LittleAsiaAllRacesCompleted, "ACHIEVEMENT_ID_21" },
		{ AchievID.DowntownBossBattlesCompleted, "ACHIEVEMENT_ID_22" },
		{ AchievID.DowntownAllRacesCompleted, "ACHIEVEMENT_ID_23" },
		{ AchievID.EngineTweaker, "ACHIEVEMENT_ID_24" },
		{ AchievID.NitrousTweaker, "ACHIEVEMENT_ID_25" },
		{ AchievID.IntakeTweaker, "ACHIEVEMENT_ID_26" },
		{ AchievID.TurboTweaker, "ACHIEVEMENT_ID_27" },
		{ AchievID.BodyTweaker, "ACHIEVEMENT_ID_28" },
		{ AchievID.TiresTweaker, "ACHIEVEMENT_ID_29" },
		{ AchievID.GearboxTweaker, "ACHIEVEMENT_ID_30" },
        { AchievID.JustOneMoreRace, "ACHIEVEMENT_ID_31" },
        { AchievID.Millionare, "ACHIEVEMENT_ID_32" },
        { AchievID.CarOfYourDreams, "ACHIEVEMENT_ID_33" },
        { AchievID.Master, "ACHIEVEMENT_ID_34" },
        { AchievID.LoyalPlayer, "ACHIEVEMENT_ID_35" },
        { AchievID.ModifiedRacer, "ACHIEVEMENT_ID_36" },
        { AchievID.DocksKing, "ACHIEVEMENT_ID_37" },
        { AchievID.SuburbsKing, "ACHIEVEMENT_ID_38" },
        { AchievID.HighwayKing, "ACHIEVEMENT_ID_39" },
        { AchievID.LittleAsiaKing, "ACHIEVEMENT_ID_40" },
        { AchievID.DowntownKing, "ACHIEVEMENT_ID_41" },
	};

	/// <summary>
	/// The same rules apply here: keys must be unique, values may repeat, and an unlisted
	/// LeaderboardID throws on an indexer lookup.
	/// </summary>
	public static readonly Dictionary<LeaderboardID, string> leaderboardIDMap = new Dictionary<LeaderboardID, string>()
	{
		{LeaderboardID.ExampleLeaderboard, "empty_id"},
		{LeaderboardID.AllPerfectStarts, "LEADERBOARD_ID_01"},
		{LeaderboardID.AllPerfectShifts, "LEADERBOARD_ID_02"},
		{LeaderboardID.TotalDistance, "LEADERBOARD_ID_03"},
		{LeaderboardID.TotalCashEarned, "LEADERBOARD_ID_04"},
		{LeaderboardID.CollectedCars, "LEADERBOARD_ID_05"},
		{LeaderboardID.Tier_1_BestTimeQuarterMile, "LEADERBOARD_ID_06"},
		{LeaderboardID.Tier_1_BestTimeHalfMile, "LEADERBOARD_ID_07"},
		{LeaderboardID.Tier_2_BestTimeQuarterMile, "LEADERBOARD_ID_08"},
		{LeaderboardID.Tier_2_BestTimeHalfMile, "LEADERBOARD_ID_09"},
		{LeaderboardID.Tier_3_BestTimeQuarterMile, "LEADERBOARD_ID_10"},
		{LeaderboardID.Tier_3_BestTimeHalfMile, "LEADERBOARD_ID_11"},
		{LeaderboardID.Tier_4_BestTimeQuarterMile, "LEADERBOARD_ID_12"},
		{LeaderboardID.Tier_4_BestTimeHalfMile, "LEADERBOARD_ID_13"},
		{LeaderboardID.Tier_5_BestTimeQuarterMile, "LEADERBOARD_ID_14"},
		{LeaderboardID.Tier_5_BestTimeHalfMile, "LEADERBOARD_ID_15"},
		{LeaderboardID.PersonalBestTimeQuarterMile, "LEADERBOARD_ID_16"},
		{LeaderboardID.PersonalBestTimeHalfMile,"LEADERBOARD_ID_17"},
		{LeaderboardID.empty_id, "empty_id" },
	};
}
