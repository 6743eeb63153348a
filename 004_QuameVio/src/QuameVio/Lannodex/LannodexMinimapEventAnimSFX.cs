/*
 * Plays a passed audio clip as a sound effect through the shared audio manager, and does nothing
 * when the clip is null.
 */
using UnityEngine;

namespace QuameVio.Lannodex
{ 
    public class LannodexMinimapEventAnimSFX : MonoBehaviour
    {
        public void PlayAudioClip( AudioClip clipName )
        {
            if (clipName != null)
            {
                AudioManager.instance.PlaySoundEffect(clipName);
            }
        }
    }
}
