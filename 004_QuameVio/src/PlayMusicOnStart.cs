/*
 * On Start, plays the assigned clip as background music through AudioManager, or logs an error if
 * none is set.
 */
using UnityEngine;

public class PlayMusicOnStart : MonoBehaviour
{
	[SerializeField] private AudioClip m_musicClip;

	private void Start()
	{
		if(m_musicClip == null)
		{
			LogIt.Error(this, "PlayMusicOnStart cannot play a null m_musicClip.");
		}
		else
		{
			AudioManager.instance.PlayBackgroundMusic(m_musicClip);
		}
	}
}
