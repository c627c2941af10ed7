using System;
using System.IO;
using UnityEngine;

/// <summary>
/// A fresh engine and save with the game's data, the player's data and the managers a purchase
/// touches, started in the order the loader starts them.
/// </summary>
static class ServicesTestGame
{
	public static void Start()
	{
		Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", Path.Combine(Path.GetTempPath(), "services-" + Guid.NewGuid().ToString("N") + ".json"));
		Engine.Reset();
		AppStateEventDispatcher.Create();
		Analytics.Init();
		GameData.Init(true);
		DistributedPrefs.Init();
		SaveManager.Create();
		CarManager.Create();
		RaceManager.Create();
		PlayerData.Load();
		Options.Load();
		ProfileData.Load();
		SocialMedia.Init();
		AchievementManager.Create();
		PromotionManager.Create();
		LootboxManager.Create();
	}
}
