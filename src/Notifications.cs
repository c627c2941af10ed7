/*
 * Schedules and clears local notifications on top of NotificationsBase. On creation it loads the
 * saved permission and per-place "asked" flags, starts the native layer, records the launch
 * notification id and clears pending notifications. It hooks app lifecycle events so pending
 * notifications are cleared on resume, and a reminder for a week later is scheduled on pause or
 * quit. CreateNotification maps a game id to a fixed Android id and icon before passing the
 * notification to the base class. Permission prompts are limited to one per session and one per
 * place, and their state is stored in PlayerPrefs as a dot-separated string.
 */
using System;
using System.Collections.Generic;
using MIVEFEN.Localization;
using MIVEFEN.Notifications;
using MIVEFEN.Notifications.Internal;
using UnityEngine;

public class Notifications : NotificationsBase<Notifications>
{
	public enum Place
	{
		Fuel,
		Daily,
		Upgrade,
		Car
	}

	private static Notifications instance;

	private const string PrefsKey = "Notifs";
	private const string DefaultChannelId = "defaultChannel";

	/// <summary>
	/// Static, so the body of Init runs at most once even if Create is called again.
	/// </summary>
	private static bool initialized;

	private bool nativeLogsEnabled = true;

	public static Notifications Instance
	{
		get
		{
			// Unity's overloaded bool test treats a destroyed component like null, so a destroyed
			// instance is also recreated here.
			if(!instance)
				Create();
			return instance;
		}
	}

	public static bool AskedAboutNotifsFuel { get; private set; }
	public static bool AskedAboutNotifsDaily { get; private set; }
	public static bool AskedAboutNotifsUpgrade { get; private set; }
	public static bool AskedAboutNotifsCar { get; private set; }

	public static bool Allowed { get; private set; }
	public static bool AskedAboutNotifsThisSession { get; private set; }

	public static string LaunchNotifId { get; private set; }

	public static void Create()
	{
		instance = CreationHelper.SpawnScriptInstance<Notifications>(PersistentAnchor.Get());
		instance.Init();
	}

	private void Init()
	{
		if (initialized)
		{
			return;
		}

		Load();

		// Set to true after Load whatever the stored bit was, so the InitInternal call below runs
		// on every first Init.
		Allowed = true;

		if (Allowed)
		{
			InitInternal(nativeLogsEnabled);
		}

		RefreshLaunchNotif();
		// Clears pending notifications at startup, the same way a resume does, because the app is
		// in the foreground.
		CancelAllNotifications();

		AppStateEventDispatcher.WillResume += instance.GameWillResume;
		AppStateEventDispatcher.WillPause += instance.GameWillPause;
		AppStateEventDispatcher.WillQuit += instance.GameWillQuit;

		initialized = true;
	}

	protected override void InitChannels()
	{
		NotificationChannel channel = new NotificationChannel(DefaultChannelId);
		channel.DisplayName = "Basic notifications";
		channel.Description = "All of the notifications";
		channel.Importance = NotificationChannel.ChannelImportance.Low;
		channel.VibrationEnabled = true;
		channel.SoundEnabled = false;
		channels = new List<NotificationChannel> { channel };
	}


	private void RefreshLaunchNotif()
	{
		LaunchNotifId = GetCurrentStartNotifIdString();
	}


	private void GameWillResume()
	{
		CancelAllNotifications();
	}


	private void GameWillPause()
	{
		SetStandardNotif();
	}


	private void GameWillQuit()
	{
		SetStandardNotif();
	}


	private void SetStandardNotif()
	{
		if (Allowed)
		{
			// Called at 09:40, this goes seven days ahead, subtracts the time of day to reach
			// midnight, then adds 17 hours, so the reminder fires at 17:00 local time a week
			// later.
			DateTime time = DateTime.Now.AddDays(7);
			time = time.Subtract(time.TimeOfDay).AddHours(17);

			string title = LocalizationManager.GetText("notif_reminder_1");
			string message = LocalizationManager.GetText("notif_reminder_2");
			CreateNotification("reminder", time, title, message);
		}
	}


	/// <summary>
	/// Records that the player was asked at this place. If they accepted and notifications were not
	/// yet allowed, it enables the native layer. It saves in every case.
	/// </summary>
	public void MarkAskedForNotifs(Place place, bool allowed)
	{
		switch (place)
		{
			case Place.Fuel:
				AskedAboutNotifsFuel = true;
				break;

			case Place.Daily:
				AskedAboutNotifsDaily = true;
				break;

			case Place.Upgrade:
				AskedAboutNotifsUpgrade = true;
				break;

			case Place.Car:
				AskedAboutNotifsCar = true;
				break;
		}

		if (allowed && !Allowed)
		{
			Allowed = true;
			InitInternal(nativeLogsEnabled);
		}

		Save();
	}


	/// <summary>
	/// Returns false once Allowed is set. A true result also sets AskedAboutNotifsThisSession, so
	/// every later call this session returns false. The caller should therefore show the prompt
	/// whenever it gets true.
	/// </summary>
	public static bool CanAskForNotifs(Place place)
	{
		if (Allowed)
		{
			return false;
		}

		if (AskedAboutNotifsThisSession)
		{
			return false;
		}

		switch (place)
		{
			case Place.Fuel:
				if (!AskedAboutNotifsFuel)
					AskedAboutNotifsThisSession = true;
				return !AskedAboutNotifsFuel;

			case Place.Daily:
				if (!AskedAboutNotifsDaily)
					AskedAboutNotifsThisSession = true;
				return !AskedAboutNotifsDaily;

			case Place.Upgrade:
				if (!AskedAboutNotifsUpgrade)
					AskedAboutNotifsThisSession = true;
				return !AskedAboutNotifsUpgrade;

			case Place.Car:
				if (!AskedAboutNotifsCar)
					AskedAboutNotifsThisSession = true;
				return !AskedAboutNotifsCar;
		}

		return false;
	}


	public void CreateNotification(string gameId, DateTime date, string title, string message)
	{
		// Nothing is scheduled unless both the permission flag and the player's option are on.
		if (Allowed && Options.NotificationsEnabled)
		{
			int androidId = 0;
			string icon = "ic_notif";

			string id;
			// All ids with the same prefix share one slot. For example, "upgnotif1" and
			// "upgnotif2" both become "upgrade" and so get Android id 5.
			if (gameId.StartsWith("upgnotif"))
				id = "upgrade";
			else if (gameId.StartsWith("carnotif"))
				id = "car";
			else
				id = gameId;

			// An id matching none of these keeps Android id 0 and icon "ic_notif". Id 0 is also
			// the one given to "dailyfailed".
			if (id.Equals("dailyfailed"))
			{
				androidId = 0;
				icon = "not_7days";
			}
			else if (id.Equals("dailycompleted"))
			{
				androidId = 1;
				icon = "not_7days";
			}
			else if (id.Equals("dailyreminder"))
			{
				androidId = 2;
				icon = "not_mostwanted";
			}
			else if (id.Equals("fuelrefill"))
			{
				androidId = 3;
				icon = "not_fuel";
			}
			else if (id.Equals("starterpack"))
			{
				androidId = 4;
				icon = "not_promo";
			}
			else if (id.Equals("upgrade"))
			{
				androidId = 5;
				icon = "not_upgrades";
			}
			else if (id.Equals("car"))
			{
				androidId = 6;
				icon = "not_car";
			}
			else if (id.Equals("reminder"))
			{
				androidId = 7;
				icon = "not_7days";
			}
			else if (id.Equals("daily_r"))
			{
				androidId = 8;
				icon = "not_fuel";
			}

			Notification notification = new Notification(androidId, GetChannel(DefaultChannelId));
			notification.IconName = icon;
			notification.TimeToFire = date;
			notification.Status = "Top Speed";
			notification.Title = title;
			notification.Content = message;
			SetNotification(notification);
		}
	}


	public void CancelAllNotifications()
	{
		RemoveAll(true);
	}


	private static void Save()
	{
		// Writes five fields in the order Load reads them: Allowed, then Fuel, Daily, Upgrade and
		// Car.
		PlayerPrefs.SetString(PrefsKey,
		                      Allowed.ToBit() + "." +
		                      AskedAboutNotifsFuel.ToBit() + "." +
		                      AskedAboutNotifsDaily.ToBit() + "." +
		                      AskedAboutNotifsUpgrade.ToBit() + "." +
		                      AskedAboutNotifsCar.ToBit());
		PlayerPrefs.Save();
	}


	private static void Load()
	{
		string notifPrefsString = PlayerPrefs.GetString(PrefsKey);

		if (!string.IsNullOrEmpty(notifPrefsString))
		{
			string[] notifPrefsBits = notifPrefsString.Split('.');
			Allowed = notifPrefsBits[0] == "1";
			AskedAboutNotifsFuel = notifPrefsBits[1] == "1";

			// A stored string with only two fields, such as "1.1", sets Allowed and Fuel and
			// leaves the Daily, Upgrade and Car flags as they were.
			if (notifPrefsBits.Length > 2)
			{
				AskedAboutNotifsDaily = notifPrefsBits[2] == "1";
				AskedAboutNotifsUpgrade = notifPrefsBits[3] == "1";
				AskedAboutNotifsCar = notifPrefsBits[4] == "1";
			}
		}
	}
}
