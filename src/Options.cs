/*
 * Holds the music and sound volumes and the notification toggle in static fields and saves them to
 * PlayerPrefs. Volume setters fire their change event only when the value differs. Mute makes both
 * volume getters report 0 without touching the stored values, so unmuting brings them back. The
 * Enabled properties map a boolean to full or zero volume and save at once, while the raw volume
 * setters do not save. Load clamps stored volumes to 0..1 and falls back to defaults if any read
 * throws.
 */
using EventExtensions;
using UnityEngine;

public static class Options
{
	private const string MusicVolumePrefsKey = "OptionsMusicVol";
	private const string SoundVolumePrefsKey = "OptionsSoundVol";
	private const string NotificationPrefsKey = "NotifEnabled";

	private const float DefaultMusicVolume = 1f;
	private const float DefaultSoundVolume = 1f;
	private const bool DefaultNotifications = true;

	private static float musicVolume = DefaultMusicVolume;
	private static float soundVolume = DefaultSoundVolume;
	private static bool notificationsEnabled = DefaultNotifications;

	/// <summary>
	/// Save never writes this, so it lasts only for the current session.
	/// </summary>
	private static bool mute;

	/// <summary>
	/// Occurs when <see cref="MusicVolume"/> changes.
	/// </summary>
	public static event EventExtensions.EventDelegate MusicVolumeChangedEvent;

	/// <summary>
	/// Occurs when <see cref="SoundVolume"/> changes.
	/// </summary>
	public static event EventExtensions.EventDelegate SoundVolumeChangedEvent;


	public static bool Mute
	{
		get { return mute; }
		set
		{
			mute = value;
			// Both events fire even when the value did not change, so listeners always re-read the
			// mute-adjusted volumes.
			MusicVolumeChangedEvent.Fire();
			SoundVolumeChangedEvent.Fire();
		}
	}


	public static float MusicVolume
	{
		get { return mute ? 0f : musicVolume; }
		set
		{
			// Exact float comparison, so setting the current value fires nothing.
			if(musicVolume != value)
			{
				musicVolume = value;
				MusicVolumeChangedEvent.Fire();
			}
		}
	}


	public static bool MusicEnabled
	{
		// Reads the mute-adjusted volume, so this reports false while muted. Setting it to true
		// while muted stores 1 but still reports 0.
		get { return !Mathf.Approximately(MusicVolume, 0f); }
		set
		{
			MusicVolume = (value ? 1f : 0f);
			Save();
		}
	}


	public static float SoundVolume
	{
		get { return mute ? 0f : soundVolume; }
		set
		{
			if(soundVolume != value)
			{
				soundVolume = value;
				SoundVolumeChangedEvent.Fire();
			}
		}
	}


	public static bool SoundEnabled
	{
		get { return !Mathf.Approximately(SoundVolume, 0f); }
		set
		{
			SoundVolume = (value ? 1f : 0f);
			Save();
		}
	}


	public static bool NotificationsEnabled
	{
		get { return notificationsEnabled; }
		set
		{
			notificationsEnabled = value;
			Save();
		}
	}


	public static void Save()
	{
		// Writes the raw stored volumes, not the values the getters report under mute.
		PlayerPrefs.SetFloat(MusicVolumePrefsKey, musicVolume);
		PlayerPrefs.SetFloat(SoundVolumePrefsKey, soundVolume);
		PlayerPrefs.SetInt(NotificationPrefsKey, notificationsEnabled.ToBit());
		PlayerPrefs.Save();
	}


	/// <summary>
	/// Fires no events, does not save and leaves mute unchanged.
	/// </summary>
	public static void Reset()
	{
		musicVolume = DefaultMusicVolume;
		soundVolume = DefaultSoundVolume;
		notificationsEnabled = DefaultNotifications;
	}


	public static void Load()
	{
		try
		{
			musicVolume = Mathf.Clamp01(PlayerPrefs.GetFloat(MusicVolumePrefsKey, DefaultMusicVolume));
			soundVolume = Mathf.Clamp01(PlayerPrefs.GetFloat(SoundVolumePrefsKey, DefaultSoundVolume));
			MusicVolumeChangedEvent.Fire();
			SoundVolumeChangedEvent.Fire();

			// A missing key reads as enabled, and any stored value other than 1 reads as disabled.
			notificationsEnabled = (PlayerPrefs.GetInt(NotificationPrefsKey, DefaultNotifications.ToBit()) == 1);
		}
		catch(System.Exception)
		{
			// Any exception sets all three values back to their defaults, including values already
			// read in this call, and no events fire afterwards.
			Reset();
		}
	}
}
