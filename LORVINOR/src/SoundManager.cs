using LORVINOR.Base;
using UnityEngine;

/// <summary>
/// Plays the game's music and sound effects, each clip loaded from Resources by its SFXType name.
/// Music and effects are silent while switched off in the settings.
/// </summary>
public class SoundManager : Singleton<SoundManager>
{
    public enum SFXType
    {
        background_music, map_music, catch_music, throw_music, generic_click, sling_sound, sling_drag, bounce_sound
    }

    private AudioSource musicSource, soundSource;
    private SFXType currentMusic;

    void Awake()
    {
        musicSource = gameObject.AddComponent<AudioSource>();
        soundSource = gameObject.AddComponent<AudioSource>();
    }

    public static void StartMusic(SFXType music, bool loop = true)
    {
        Instance.currentMusic = music;
        Instance.musicSource.clip = Resources.Load(music.ToString()) as AudioClip;
        Instance.musicSource.loop = loop;
        Instance.musicSource.volume = CustomPlayerPrefs.BGMEnabled ? 1f : 0f;
        Instance.musicSource.Play();
    }

    /// <summary>
    /// Keeps this music playing if it already is, else starts it.
    /// </summary>
    public static void ContinueMusic(SFXType music)
    {
        if (Instance.currentMusic != music || !Instance.musicSource.isPlaying)
        {
            StartMusic(music);
        }
    }

    public static void StopMusic()
    {
        Instance.musicSource.Stop();
    }

    public static void StartSound(SFXType sound, float pitch = 1f)
    {
        StartSound(Resources.Load(sound.ToString()) as AudioClip, pitch);
    }

    /// <summary>
    /// A pitch of 0 or less plays the clip at its own pitch.
    /// </summary>
    public static void StartSound(AudioClip clip, float pitch)
    {
        Instance.soundSource.pitch = pitch > 0f ? pitch : 1f;
        Instance.soundSource.PlayOneShot(clip, CustomPlayerPrefs.SFXEnabled ? 1f : 0f);
    }
}
