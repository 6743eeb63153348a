using System;
using System.Collections;
using QuameVio.ServerService;
using UnityEngine;
using Object = UnityEngine.Object;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Loads the UI picture of a character or decoration: the graphic prefab the database names
	/// (the shared decoration one, or the male or female character one) is put under a parent,
	/// then a decoration shows its thumbnail and a character wears its skin. Loading runs as a
	/// coroutine of the runner given; Instance runs on its own object.
	/// </summary>
	public class CollectionNpcGraphicLoader
	{
		private const string ThumbnailBundleName = "cdn-decoration-thumbnails-2.3";

		private readonly MonoBehaviour m_runner;

		public static CollectionNpcGraphicLoader Instance { get; private set; }

		public CollectionNpcGraphicLoader(MonoBehaviour runner)
		{
			m_runner = runner;
		}

		public static void CreateInstance()
		{
			GameObject runner = new GameObject("CollectionNpcGraphicLoader");
			Object.DontDestroyOnLoad(runner);
			Instance = new CollectionNpcGraphicLoader(runner.AddComponent<CoroutineRunner>());
		}

		/// <summary>
		/// The decoration's thumbnail from the downloaded thumbnail bundle; null while that bundle
		/// is not downloaded or holds no such sprite.
		/// </summary>
		public static Sprite GetDecorationThumbnailSprite(string decorationId)
		{
			string path = DownloadManager.Instance.GetDownloadedFilePath(ThumbnailBundleName + "." + AssetBundleUtility.GetActivePlatform());
			AssetBundleManager bundle = string.IsNullOrEmpty(path) ? null : AssetBundleManager.LoadFromFile(path);
			return bundle == null ? null : bundle.LoadAsset<Sprite>(decorationId);
		}

		/// <summary>
		/// The callback receives the new graphic, or null when the id or its prefab is unknown.
		/// </summary>
		public void GetGraphicInstance(string npcId, Action<CollectNpcGraphicController> loadedCallback, Transform parent)
		{
			m_runner.StartCoroutine(LoadGraphicRoutine(npcId, loadedCallback, parent));
		}

		private IEnumerator LoadGraphicRoutine(string npcId, Action<CollectNpcGraphicController> loadedCallback, Transform parent)
		{
			SmurfDatabase database = SmurfDatabase.Instance;
			BasePlaceableData data;
			if (!database.TryGetBasePlaceableData(npcId, out data))
			{
				LogIt.Error("CollectionNpcGraphicLoader", "No data for " + npcId);
				loadedCallback.Dispatch(null);
				yield break;
			}

			bool isDecoration = database.GetNpcType(npcId) == NpcType.DECORATION;
			DefaultAnimationData characterData = data.modelData.gender == NpcGender.FEMALE ? database.DefaultFemaleSmurfAnimationData : database.DefaultMaleSmurfAnimationData;
			ResourceRequest request = Resources.LoadAsync<CollectNpcGraphicController>(isDecoration ? database.SharedDecorationData.graphicResourcePath : characterData.graphicResourcePath);
			yield return request;

			CollectNpcGraphicController prefab = request.asset as CollectNpcGraphicController;
			if (prefab == null || parent == null)
			{
				LogIt.Error("CollectionNpcGraphicLoader", "Cannot show the graphic of " + npcId);
				loadedCallback.Dispatch(null);
				yield break;
			}

			CollectNpcGraphicController graphic = Object.Instantiate(prefab, parent, false);
			if (isDecoration)
			{
				graphic.SetSprite(GetDecorationThumbnailSprite(npcId));
			}
			else
			{
				BaseNpcAnimationController skinned = graphic.GetComponentInChildren<BaseNpcAnimationController>();
				if (skinned != null)
				{
					skinned.SetSkin(data.modelData.spineAnimationData.skinName);
				}
			}

			loadedCallback.Dispatch(graphic);
		}
	}
}
