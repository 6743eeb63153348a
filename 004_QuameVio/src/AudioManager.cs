using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the background music and the sound effects, at the music and effect volumes the player
/// chose (kept in PlayerPrefs). Created on first use and kept across scenes. Each started effect
/// gets an id by which it can be checked or stopped.
/// </summary>
public class AudioManager : MonoBehaviour
{
    private const string BgmVolumeKey = "AudioManager.bgmVolume";
    private const string SfxVolumeKey = "AudioManager.sfxVolume";

    private static AudioManager s_instance;

    private AudioSource m_bgmSource;
    private AudioSourcePool m_sfxPool;
    private readonly Dictionary<int, AudioSource> m_playingEffects = new Dictionary<int, AudioSource>();
    private readonly Dictionary<int, int> m_effectOnChannel = new Dictionary<int, int>();
    private readonly Dictionary<AudioClip, float> m_lastPlayTime = new Dictionary<AudioClip, float>();
    private int m_nextEffectId = 1;
    private Coroutine m_bgmFade;

    public static AudioManager instance
    {
        get
        {
            if (s_instance == null)
            {
                var gameObject = new GameObject("AudioManager");
                DontDestroyOnLoad(gameObject);
                s_instance = gameObject.AddComponent<AudioManager>();
            }
            return s_instance;
        }
    }

    public float bgmVolume { get; private set; }

    public float sfxVolume { get; private set; }

    private void Awake()
    {
        s_instance = this;
        bgmVolume = PlayerPrefs.GetFloat(BgmVolumeKey, 1f);
        sfxVolume = PlayerPrefs.GetFloat(SfxVolumeKey, 1f);
        m_bgmSource = gameObject.AddComponent<AudioSource>();
        m_bgmSource.loop = true;
        m_bgmSource.playOnAwake = false;
        m_sfxPool = gameObject.AddComponent<AudioSourcePool>();
    }

    private void Update()
    {
        // Finished effects give their source back to the pool.
        List<int> finished = null;
        foreach (var pair in m_playingEffects)
        {
            if (!pair.Value.isPlaying)
                (finished ?? (finished = new List<int>())).Add(pair.Key);
        }
        if (finished != null)
            finished.ForEach(StopSoundEffect);
    }

    public void SetBackgroundMusicVolume(float volume)
    {
        bgmVolume = volume;
        m_bgmSource.volume = volume;
        PlayerPrefs.SetFloat(BgmVolumeKey, volume);
    }

    public void SetSoundEffectsVolume(float volume)
    {
        sfxVolume = volume;
        PlayerPrefs.SetFloat(SfxVolumeKey, volume);
    }

    public void PlayBackgroundMusic(AudioClip clip)
    {
        if (m_bgmFade != null)
        {
            StopCoroutine(m_bgmFade);
            m_bgmFade = null;
        }
        if (m_bgmSource.clip == clip && m_bgmSource.isPlaying)
            return;
        m_bgmSource.clip = clip;
        m_bgmSource.volume = bgmVolume;
        if (clip != null)
            m_bgmSource.Play();
    }

    /// <summary>
    /// Fades the music out over the given seconds, then stops it.
    /// </summary>
    public void StopBackgroundMusic(float fadeOutDuration = 0f)
    {
        if (m_bgmFade != null)
            StopCoroutine(m_bgmFade);
        m_bgmFade = StartCoroutine(FadeOutBackgroundMusic(fadeOutDuration));
    }

    public AudioClip GetActiveBackgroundMusic()
    {
        return m_bgmSource.isPlaying ? m_bgmSource.clip : null;
    }

    public void PlaySoundEffect(AudioClip clip)
    {
        int id;
        PlaySoundEffect(clip, 1f, false, out id);
    }

    public void PlaySoundEffect(AudioClip clip, float volume)
    {
        int id;
        PlaySoundEffect(clip, volume, false, out id);
    }

    public bool PlaySoundEffect(AudioClip clip, out int id)
    {
        return PlaySoundEffect(clip, 1f, false, out id);
    }

    public bool PlaySoundEffect(AudioClip clip, float volume, bool loop, out int id)
    {
        return PlaySoundEffect(clip, new AudioClipConfiguration { volume = volume, loop = loop }, out id);
    }

    /// <summary>
    /// A sting plays at the music volume; stopBgm stops the music first; an effect on a channel
    /// other than 0 stops the effect playing on that channel. False when nothing was started.
    /// </summary>
    public bool PlaySoundEffect(AudioClip clip, AudioClipConfiguration config, out int id)
    {
        id = 0;
        if (clip == null)
            return false;
        if (config.stopBgm)
            StopBackgroundMusic();

        int previous;
        if (config.channel != 0 && m_effectOnChannel.TryGetValue(config.channel, out previous))
            StopSoundEffect(previous);

        AudioSource source = m_sfxPool.GetInstance();
        source.clip = clip;
        source.loop = config.loop;
        source.volume = config.volume * (config.isSting ? bgmVolume : sfxVolume);
        source.Play();

        id = m_nextEffectId++;
        m_playingEffects[id] = source;
        if (config.channel != 0)
            m_effectOnChannel[config.channel] = id;
        m_lastPlayTime[clip] = Time.unscaledTime;
        return true;
    }

    /// <summary>
    /// Skipped when the same clip started less than a second ago.
    /// </summary>
    public void PlaySFXOnceWithinOneSecond(AudioClip clip)
    {
        float lastTime;
        if (clip != null && m_lastPlayTime.TryGetValue(clip, out lastTime) && Time.unscaledTime - lastTime < 1f)
            return;
        PlaySoundEffect(clip);
    }

    public bool IsSoundEffectPlaying(int id)
    {
        AudioSource source;
        return m_playingEffects.TryGetValue(id, out source) && source.isPlaying;
    }

    public void StopSoundEffect(int id)
    {
        AudioSource source;
        if (!m_playingEffects.TryGetValue(id, out source))
            return;
        m_playingEffects.Remove(id);
        foreach (var pair in m_effectOnChannel)
        {
            if (pair.Value == id)
            {
                m_effectOnChannel.Remove(pair.Key);
                break;
            }
        }
        m_sfxPool.Pool(source);
    }

    private IEnumerator FadeOutBackgroundMusic(float duration)
    {
        float startVolume = m_bgmSource.volume;
        for (float time = 0f; time < duration; time += Time.unscaledDeltaTime)
        {
            m_bgmSource.volume = startVolume * (1f - time / duration);
            yield return null;
        }
        m_bgmSource.Stop();
        m_bgmSource.volume = bgmVolume;
        m_bgmFade = null;
    }
}

// Some callers also import one of these namespaces; AudioManager stands in the global one, where they and
// all its other callers find it.
namespace QuameVio.Frameworks.Audio { }
namespace QuameVio.Frameworks.AudioSystem { }
namespace QuameVio.Frameworks.QuameVioSound { }
