/*
 * Static entry point for scene loading that passes calls to a LoadingScreenLoader. The loader is
 * found in the scene or instantiated from a Resources prefab on first use, then cached. The
 * loader's pre-load event is raised again as the static PreLoadLevelEvent, so listeners need no
 * loader reference.
 */
using System;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	public class LoadingScreen
	{
		private const string path = "Loading/LoadingScreen";

		public static event Action PreLoadLevelEvent;

		private static LoadingScreenLoader s_loader;
		static private LoadingScreenLoader loader
		{
			get
			{
				// A destroyed loader compares equal to null under Unity's object equality, so the
				// lookup runs again once the old one is gone.
				if (s_loader == null)
				{
					s_loader = GameObject.FindObjectOfType<LoadingScreenLoader>();
					if (s_loader != null)
					{
						s_loader.PreLoadLevelEvent += OnPreLevelLoad;
					}
					if(s_loader == null)
					{
						var p = Resources.Load<LoadingScreenLoader>(path);
						if(p == null)
						{
							LogIt.Error("LoadingScreen","null prefab when attempting to load from resources path " + path);
						}
						else
						{
							s_loader = GameObject.Instantiate(p);
							
							if (s_loader == null)
							{
							    Debug.LogError("Cannot find Loader object from the scene. Cannot find Loader from Resources folder: " + path);
							}
							else
							{
							    // An instantiated loader gets the pre-load forwarding here; one
							    // already in the scene gets it after the lookup.
							    s_loader.PreLoadLevelEvent += OnPreLevelLoad;
							}
						}
					}
				}
				
				return s_loader;
			}
		}
		
		public static bool isLoading {
			get {
					return loader.isLoading;
			}
		}
		
		public static void LoadLevel(string levelName) {
			loader.LoadLevel(levelName);
		}
		
		static void OnPreLevelLoad()
		{
			if(PreLoadLevelEvent != null)
			{
				PreLoadLevelEvent();
			}
		}
	}
}
