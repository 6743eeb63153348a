using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Loads scenes behind the loading screen; it survives the scene changes it makes. One load at
	/// a time.
	/// </summary>
	public class LoadingScreenLoader : MonoBehaviour
	{
		public event Action PreLoadLevelEvent;

		public bool isLoading { get; private set; }

		private void Awake()
		{
			DontDestroyOnLoad(gameObject);
		}

		public void LoadLevel(string levelName)
		{
			if (isLoading)
			{
				LogIt.Warn(this, "Already loading a level; ignoring " + levelName);
				return;
			}
			StartCoroutine(LoadLevelRoutine(levelName));
		}

		private IEnumerator LoadLevelRoutine(string levelName)
		{
			isLoading = true;
			if (PreLoadLevelEvent != null)
			{
				PreLoadLevelEvent();
			}
			yield return SceneManager.LoadSceneAsync(levelName);
			isLoading = false;
		}
	}
}
