/*
 * Plays a looping music track on one audio source and one-shot sounds on another, with each source
 * at its options volume. Awake sets the static instance, subscribes to the volume change events,
 * applies the current volumes and starts the menu music. OnDestroy removes those subscriptions.
 */
using UnityEngine;

/// <summary>
/// The menu's music and sounds, at the volumes set in the options.
/// </summary>
public class MenuAudio : MonoBehaviour
{
    public static MenuAudio instance;

    public AudioSource musicSource;
    public AudioSource soundSource;

    public AudioClip menuMusic;
    public AudioClip garageMusic;

    public AudioClip currencyUpSound;
    public AudioClip gratificationSound;
    public AudioClip shopGratificationSound;

    private void Awake()
    {
        // A later Awake replaces this reference with its own object.
        instance = this;
        Options.MusicVolumeChangedEvent += RefreshVolumes;
        Options.SoundVolumeChangedEvent += RefreshVolumes;
        RefreshVolumes();
        PlayMusic(menuMusic);
    }

    private void OnDestroy()
    {
        // Without this, the static Options events would keep calling RefreshVolumes on a destroyed
        // object.
        Options.MusicVolumeChangedEvent -= RefreshVolumes;
        Options.SoundVolumeChangedEvent -= RefreshVolumes;
    }

    private void RefreshVolumes()
    {
        musicSource.volume = Options.MusicVolume;
        soundSource.volume = Options.SoundVolume;
    }

    public void SwitchToGarage()
    {
        PlayMusic(garageMusic);
    }

    public void SwitchFromGarage()
    {
        PlayMusic(menuMusic);
    }

    public void PlayCurrencyUp()
    {
        // PlayOneShot lets this sound overlap others already playing on the same source.
        soundSource.PlayOneShot(currencyUpSound);
    }

    public void PlayGratification()
    {
        soundSource.PlayOneShot(gratificationSound);
    }

    public void PlayShopGratification()
    {
        soundSource.PlayOneShot(shopGratificationSound);
    }

    private void PlayMusic(AudioClip clip)
    {
        // Asking for the clip that is already set does not restart the track from its beginning.
        if (musicSource.clip != clip)
        {
            musicSource.clip = clip;
            musicSource.loop = true;
            musicSource.Play();
        }
    }
}
