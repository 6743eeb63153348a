/*
 * Keeps a reusable list of AudioSource components on this GameObject: Awake adds prewarmCount of
 * them, GetInstance takes the oldest one or adds a new one when the list is empty, and Pool puts
 * one back. Sources are reset when handed out and when returned.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioSourcePool : MonoBehaviour
{
	public int prewarmCount;
	private List<AudioSource> m_pool;

	private List <AudioSource >pool{
		get{
			if (m_pool == null ){
				m_pool = new List<AudioSource>();
			}

			return m_pool;
		}
	}

	public AudioSource GetInstance (){
		AudioSource instance = null;
		if (pool.Count > 0 ){
			// The pool getter on the line above has already created m_pool, so reading the field
			// directly here cannot hit null.
			instance = m_pool[0];
			pool.RemoveAt (0);
		}else{
			instance = gameObject.AddComponent <AudioSource>();
		}

		CleanAudioSource (instance);
		
		return instance;
	}

	public void Pool (AudioSource audioSource){
		CleanAudioSource (audioSource);
		pool.Add (audioSource);
	}

	private void CleanAudioSource (AudioSource audioSource){
		audioSource.Stop ();
		audioSource.volume = 1.0f;
		audioSource.clip = null;
		audioSource.loop = false;
		audioSource.mute = false;
		audioSource.playOnAwake = false;
	}

	private void Prewarm (){
		for ( int i = 0 ; i < prewarmCount ; i++ ){
			var instance = gameObject.AddComponent <AudioSource>();
			pool.Add (instance);
		}
	}

	// Use this for initialization
	void Awake ()
	{
		Prewarm ();
	}
}
