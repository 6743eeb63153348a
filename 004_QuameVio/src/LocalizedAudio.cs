/*
 * Pairs language codes with audio clips: the audio getter scans the pairs in order for the current
 * localization language and otherwise falls back to the first entry, so the array needs at least
 * one element.
 */
using UnityEngine;

[System.Serializable]
public class LocalizedAudio
{
    public AudioCoupling[] locationClips = new AudioCoupling[1];

    public AudioClip audio
    {
        get
        {
            for (int i = 0; i < locationClips.Length; i++)
            {
                if (locationClips[i].language == QuameVio.Frameworks.Localization.Localization.GetLanguage())
                    return locationClips[i].clip;
            }
            return locationClips[0].clip;
        }
    }

    [System.Serializable]
    public struct AudioCoupling
    {
        public string language;
        public AudioClip clip;
    }
}
