/*
 * Serializable data that pairs an audio clip and a free-text note with its playback settings:
 * volume, looping, whether it stops background music, a sting flag and a channel number.
 */
using UnityEngine;

[System.Serializable]
public class AudioClipConfiguration
{
    public float volume = 1;
    public bool loop = false;
    public bool stopBgm = false;
    public bool isSting = false;
    public int channel = 0;
    
}

[System.Serializable]
public class AudioConfigPair
{
    public string note;
    public AudioClip audioClip;
    public AudioClipConfiguration config;

    public AudioConfigPair()
    {
        config = new AudioClipConfiguration();
    }

    /// <summary>
    /// Copies each setting into a fresh configuration, so later edits to either pair's config stay
    /// separate; the clip reference itself is shared.
    /// </summary>
    public AudioConfigPair(AudioConfigPair other)
    {
        note = other.note;
        audioClip = other.audioClip;
        config = new AudioClipConfiguration();
        config.volume = other.config.volume;
        config.loop = other.config.loop;
        config.stopBgm = other.config.stopBgm;
        config.isSting = other.config.isSting;
        config.channel = other.config.channel;
    }
}
