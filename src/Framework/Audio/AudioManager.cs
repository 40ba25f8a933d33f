/*
 * Plays looping background music and one-shot sounds through one object that persists across scene
 * loads. That object is created the first time Instance is read. The mute flags are stored in
 * PlayerPrefs and read back when the object is made.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    private static AudioManager instance;
    public static AudioManager Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("AudioManager");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<AudioManager>();
                instance.musicSource = go.AddComponent<AudioSource>();
                instance.musicSource.loop = true;
                instance.musicSource.mute = PlayerPrefs.GetInt("MusicMute", 0) == 1;
                instance.soundSource = go.AddComponent<AudioSource>();
                instance.soundSource.mute = PlayerPrefs.GetInt("SoundMute", 0) == 1;
            }
            return instance;
        }
    }

    private AudioSource musicSource;
    private AudioSource soundSource;

    public bool SoundMute
    {
        get { return soundSource.mute; }
    }

    public void PlayMusic(AudioClip clip)
    {
        // Asking for the clip that is already set does nothing, so the music is not restarted.
        if (clip == null || musicSource.clip == clip)
        {
            return;
        }
        musicSource.clip = clip;
        musicSource.Play();
    }

    public void PlaySound(AudioClip clip)
    {
        if (clip != null && !SoundMute)
        {
            soundSource.PlayOneShot(clip);
        }
    }

    public void PlaySound(AudioClip clip, GameObject go)
    {
        // Plays from the target's own AudioSource, adding one if it is missing. The global sound
        // mute still decides whether anything plays.
        if (clip == null || SoundMute || go == null)
        {
            return;
        }
        AudioSource source = go.GetComponent<AudioSource>();
        if (source == null)
        {
            source = go.AddComponent<AudioSource>();
        }
        source.PlayOneShot(clip);
    }

    public void SetSoundMute(bool mute)
    {
        soundSource.mute = mute;
        PlayerPrefs.SetInt("SoundMute", mute ? 1 : 0);
    }

    /// <summary>
    /// Muting keeps the music running silently and stores the flag.
    /// </summary>
    public void SetMusicMute(bool mute)
    {
        musicSource.mute = mute;
        PlayerPrefs.SetInt("MusicMute", mute ? 1 : 0);
    }
}
