/*
 * Runs the startup sequence once as a coroutine, creating or initializing each subsystem in a
 * fixed order and yielding a frame between groups so the work is spread across several frames. The
 * initializing and initialized flags keep a second run from starting while one is in progress or
 * after it has finished. ForceReload re-reads saved state into managers that already exist, and
 * can first load through SaveManager.
 */
using System.Collections;
using DG.Tweening;
using MIVEFEN.Localization;
using MIVEFEN.Notifications;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Global
{
	public static bool debugGUIEnabled = true;

	private static bool initializing;
	private static bool initialized;

	public static bool Initializing
	{
		get { return initializing; }
	}


	public static bool Initialized
	{
		get { return initialized; }
	}


	public static IEnumerator InitCoroutine()
	{
		// A coroutine started while another run is in progress, or after one has finished, ends at
		// once without doing anything.
		if (!initialized && !initializing)
		{
			initializing = true;
			FallbackAudioListener.Create();
			GameSessionInfo.Init();
			EscapeButtonHandler.Init();
			AppStateEventDispatcher.Create();
			DateTimeStore.Init();
			DOTween.Init(false, true, LogBehaviour.Default);
			// Each yield return null pauses until the next frame, so no single frame carries the
			// whole startup cost.
			yield return null;

			Analytics.Init();
			GameAnalytics.Init();
			yield return null;

			GameData.Init(false);
			yield return null;

			GameServices.Init();
			yield return null;

			DistributedPrefs.Init();
			SaveManager.Create();
			yield return null;

			CarManager.Create();
			RaceManager.Create();
			PlayerData.Load();
			Options.Load();
			ProfileData.Load();
			PopupManager.Init();
			SocialMedia.Init();
			yield return null;

			MultiplayerController.Init();
			yield return null;

			FreeFuelTimer.Create();
			TutorialManager.Create();
			AchievementManager.Create();
			PromotionManager.Create();
			DailyRewardsManager.Create();
			DailyTasksManager.Create();
			LootboxManager.Create();
			GameAnalytics.Load();
			yield return null;

			StoreManager.Create();
			yield return null;

			AdManager.Create();
			yield return null;

			Notifications.Create();

			// Set only after the last step, so Initialized stays false for the whole multi-frame
			// run.
			initialized = true;
		}
	}


	public static void ForceReload(bool loadFromManager = false)
	{
		// SaveManager loads before every per-manager Load call below, so those calls run after its
		// load.
		if (loadFromManager)
		{
			SaveManager.Instance.Load();
		}

		AchievementManager.Instance.Load();
		CarManager.Instance.Load();
		PromotionManager.Instance.Load();
		RaceManager.Instance.Load();
		PlayerData.Load();
		ProfileData.Load();
		StoreManager.Load();
		TutorialManager.Instance.Load();
		TutorialManager.Instance.RefreshTut();

		// The managers above are reached through Instance with no check, but these four are
		// guarded by HasInstance and are skipped if they were never created.
		if (DailyRewardsManager.HasInstance())
			DailyRewardsManager.Instance.Load();

		if (DailyTasksManager.HasInstance())
			DailyTasksManager.Instance.Load();

		if (LootboxManager.HasInstance())
			LootboxManager.Instance.Load();

		if (VersusManager.HasInstance())
			VersusManager.Instance.Load();

		GameAnalytics.Load();
	}


	public static bool PauseEventSuppressed()
	{
		// Pause events count as suppressed while the active scene is the one named "Loader".
		return SceneManager.GetActiveScene().name == "Loader";
	}


	private static string GetTag()
	{
		return "[Global] ";
	}
}
