/*
 * Builds Spine skeleton data and animators at runtime from atlas text, skeleton data and textures,
 * and caches each resulting SkeletonDataAsset by NPC id for GetSkeletonData. CreateInstance builds
 * data for one NPC and spawns an animator. CreateSkeletonDataForMultipleNpcs builds one shared
 * asset with a ghost shader and maps every given id to it without spawning anything. The cache is
 * cleared on the first scene unload after Awake, and the handler unsubscribes at that point.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Spine.Unity;

namespace QuameVio.Lannodex
{
    public class SmurfsSpineBuilder : MonoBehaviour
    {
        /// <summary>
        /// Overwritten by every Awake, so it refers to the most recently awakened builder.
        /// </summary>
        private static SmurfsSpineBuilder m_instance;

        /// <summary>
        /// Keys are NPC ids, and several ids may share one asset.
        /// </summary>
        private Dictionary<string, SkeletonDataAsset> m_cachedSkeletonDataAsset = new Dictionary<string, SkeletonDataAsset>();

        [System.Obsolete("WARNING: Not a singleton! Please pass a reference instead.")]
        public static SmurfsSpineBuilder Instance { get { return m_instance; } }
        #region Unity Propeties
        private void Awake()
        {
            m_instance = this;
            // Removing before adding keeps at most one subscription for this instance if Awake
            // runs again.
            SceneManager.sceneUnloaded -= SceneManagerOnSceneUnloaded;
            SceneManager.sceneUnloaded += SceneManagerOnSceneUnloaded;
        }
        #endregion
        #region Class Functions

        private void SceneManagerOnSceneUnloaded(Scene arg0)
        {
            // Because the handler unsubscribes on the first unload, a builder that outlives that
            // scene keeps its cache across later unloads.
            SceneManager.sceneUnloaded -= SceneManagerOnSceneUnloaded;
            ClearCachedData();
        }
        #endregion
        #region Spine Animation

        public SkeletonAnimator CreateInstance(string npcId, TextAsset atlasText, TextAsset skeletonData, Texture2D[] textures)
        {
            // setup atlas

            Shader shader = Shader.Find("Spine/Skeleton");

            Material material = new Material(shader);

            // Queue 3000 is the start of Unity's Transparent range; the cutoff of 0.1 is passed to
            // the shader's _Cutoff property.
            material.renderQueue = 3000;
            material.SetFloat("_Cutoff", 0.1f);
            material.mainTexture = Texture2D.blackTexture;

            AtlasAsset atlasAsset = AtlasAsset.CreateRuntimeInstance(atlasText, textures, material, true);

            // setup skeletonData
            SkeletonDataAsset skeletonDataAsset = SkeletonDataAsset.CreateRuntimeInstance(skeletonData, atlasAsset, true, 0.01f);
            // The data was built at scale 0.01, so 100 skeleton units become one world unit; this
            // call spawns a new GameObject that renders it.
            SkeletonAnimator animator = SkeletonRenderer.NewSpineGameObject<SkeletonAnimator>(skeletonDataAsset);



            // Indexer assignment replaces any earlier entry for the same id instead of throwing.
            m_cachedSkeletonDataAsset[npcId] = skeletonDataAsset;

            return animator;
        }

        public void CreateSkeletonDataForMultipleNpcs(List<string> npcIds, TextAsset atlasText, TextAsset skeletonData, Texture2D[] textures)
        {
            // An empty list returns before any shader, material or asset is created.
            if (npcIds.Count <= 0)
            {
                return;
            }

            Shader shader = Shader.Find("Spine/Special/SkeletonGhost");
            Material material = new Material(shader);
            material.renderQueue = 3000;
            material.SetFloat("_Cutoff", 0.1f);
            material.mainTexture = Texture2D.blackTexture;
            // One material per texture, each cloned from the template so that shader, queue and
            // cutoff are shared while the main texture differs; for example, three textures give
            // three materials.
            Material[] materials = new Material[textures.Length];
            for (int i = 0; i < textures.Length; i++)
            {
                materials[i] = new Material(material);
                materials[i].mainTexture = textures[i];
            }

            AtlasAsset atlasAsset = AtlasAsset.CreateRuntimeInstance(atlasText, materials, true);

            // setup skeletonData
            SkeletonDataAsset skeletonDataAsset = SkeletonDataAsset.CreateRuntimeInstance(skeletonData, atlasAsset, true, 0.01f);
            // Every id maps to the same SkeletonDataAsset object, so a later CreateInstance for
            // one of these ids replaces only that id's entry.
            for (int i = 0; i < npcIds.Count; i++)
            {
                m_cachedSkeletonDataAsset[npcIds[i]] = skeletonDataAsset;
            }
        }
        public SkeletonDataAsset GetSkeletonData(string npcId)
        {
            // Returns null for an unknown id, including after the cache has been cleared by a
            // scene unload.
            if (m_cachedSkeletonDataAsset.ContainsKey(npcId))
            {
                return m_cachedSkeletonDataAsset[npcId];
            }

            return null;
        }
        /// <summary>
        /// Spawns an animator from an existing asset without rebuilding it or touching the cache.
        /// </summary>
        public SkeletonAnimator CreateInstance(SkeletonDataAsset _skeletonDataAsset)
        {
            return SkeletonRenderer.NewSpineGameObject<SkeletonAnimator>(_skeletonDataAsset);
        }
        private void ClearCachedData()
        {
            // The else branch recreates the dictionary only if the field has been set to null.
            if (m_cachedSkeletonDataAsset != null)
            {
                m_cachedSkeletonDataAsset.Clear();
            }
            else
            {
                m_cachedSkeletonDataAsset = new Dictionary<string, SkeletonDataAsset>();
            }
        }
        #endregion
    }

}
