using System.Collections;
using System.IO;
using Spine.Unity;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Builds the animated model of a character or decoration as a coroutine of the runner given. A
	/// prefab model comes from the built-in collection model bundle, else from the downloaded one;
	/// a Spine character is built from the skeleton data the collection cached for it, in its skin,
	/// driven by the gender's animator controller, on the model of Resources (which holds the click
	/// target it is dragged by). Missing art gives that model alone.
	/// </summary>
	public class CollectionNpcAnimationLoader
	{
		private static readonly string[] ModelBundleNames = { "local-collection-object-prefab-models", "cdn-collection-object-prefab-models-2.3" };
		private const string ModelResourcePath = "CollectionNpcModel";

		private readonly MonoBehaviour m_runner;

		public CollectionNpcAnimationLoader(MonoBehaviour runner)
		{
			m_runner = runner;
		}

		public AnimationResourceRequest GetAnimInstanceAsync(string npcId, CollectionNpcAnimationData animationData)
		{
			return GetAnimInstanceAsync(npcId, animationData.modelData);
		}

		public AnimationResourceRequest GetAnimInstanceAsync(string npcId, ModelData modelData, Transform parent = null)
		{
			AnimationResourceRequest request = new AnimationResourceRequest();
			m_runner.StartCoroutine(LoadRoutine(npcId, modelData, parent, request));
			return request;
		}

		private IEnumerator LoadRoutine(string npcId, ModelData modelData, Transform parent, AnimationResourceRequest request)
		{
			GameObject model = null;
			if (modelData.usePrefab)
			{
				foreach (string bundleName in ModelBundleNames)
				{
					AssetBundleManager bundle = AssetBundleManager.LoadFromFile(Path.Combine(AssetBundleManagerSettings.instance.builtInAssetBundlesPath, bundleName));
					if (bundle == null)
					{
						continue;
					}

					AssetBundleRequest prefabRequest = bundle.LoadAssetAsync<GameObject>(modelData.prefabName);
					yield return prefabRequest;
					if (prefabRequest.asset != null)
					{
						model = (GameObject)Object.Instantiate(prefabRequest.asset);
						break;
					}
				}
			}
			else
			{
				model = BuildSpineModel(npcId, modelData);
			}

			if (model == null)
			{
				LogIt.Warn("CollectionNpcAnimationLoader", "No art for " + npcId + "; using the model without it.");
				model = NewModel(npcId);
			}

			CollectNpcAnimController anim = model.GetComponent<CollectNpcAnimController>();
			if (anim == null)
			{
				anim = model.AddComponent<CollectNpcAnimController>();
			}

			if (parent != null)
			{
				anim.transform.SetParent(parent, false);
			}

			request.Complete(anim);
		}

		private static GameObject BuildSpineModel(string npcId, ModelData modelData)
		{
			SkeletonDataAsset skeletonData = SmurfsSpineBuilder.Instance == null ? null : SmurfsSpineBuilder.Instance.GetSkeletonData(npcId);
			if (skeletonData == null)
			{
				return null;
			}

			SkeletonAnimator skeleton = SmurfsSpineBuilder.Instance.CreateInstance(skeletonData);
			skeleton.initialSkinName = modelData.spineAnimationData.skinName;
			skeleton.Initialize(true);
			if (modelData.spineAnimationData.modelScale > 0f)
			{
				skeleton.transform.localScale = Vector3.one * modelData.spineAnimationData.modelScale;
			}

			GameObject model = NewModel(npcId);
			skeleton.transform.SetParent(model.transform, false);
			DefaultAnimationData genderData = modelData.gender == NpcGender.FEMALE ? SmurfDatabase.Instance.DefaultFemaleSmurfAnimationData : SmurfDatabase.Instance.DefaultMaleSmurfAnimationData;
			model.GetComponent<CollectNpcAnimController>().SetSkeletonAnimator(skeleton, Resources.Load<RuntimeAnimatorController>(genderData.AnimatorFilePath));
			return model;
		}

		private static GameObject NewModel(string npcId)
		{
			GameObject model = Object.Instantiate(Resources.Load<GameObject>(ModelResourcePath));
			model.name = npcId;
			return model;
		}
	}
}
