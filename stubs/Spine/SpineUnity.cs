// Stand-in for the Spine Unity runtime (Spine.Unity): atlas and skeleton data assets (made at run time from text
// assets), the SkeletonRenderer/SkeletonAnimation/SkeletonAnimator/SkeletonGraphic components holding the state
// the code sets and reads, and the mesh-generation types the repo's sliver names. Animation states advance on
// the frame loop; nothing is drawn.
using UnityEngine;

namespace Spine.Unity
{
    public class MeshGenerator { }

    public class SubmeshInstruction { }

    public class AtlasAsset : ScriptableObject
    {
        public static AtlasAsset CreateRuntimeInstance(TextAsset atlasText, Material[] materials, bool initialize)
        {
            return CreateInstance<AtlasAsset>();
        }

        public static AtlasAsset CreateRuntimeInstance(TextAsset atlasText, Texture2D[] textures, Material materialPropertySource, bool initialize)
        {
            return CreateInstance<AtlasAsset>();
        }
    }

    public class SkeletonDataAsset : ScriptableObject
    {
        public TextAsset skeletonJSON;
        SkeletonData m_skeletonData;

        public static SkeletonDataAsset CreateRuntimeInstance(TextAsset skeletonDataFile, AtlasAsset atlasAsset, bool initialize, float scale = 0.01f)
        {
            var asset = CreateInstance<SkeletonDataAsset>();
            asset.skeletonJSON = skeletonDataFile;
            if (initialize) asset.GetSkeletonData(true);
            return asset;
        }

        /// <summary>The data read from skeletonJSON (once); null, with an error logged, when it is missing or unreadable.</summary>
        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (m_skeletonData != null) return m_skeletonData;
            if (skeletonJSON == null)
            {
                if (!quiet) Debug.LogError("Skeleton JSON file not set for SkeletonData asset: " + name, this);
                return null;
            }
            try
            {
                return m_skeletonData = SkeletonData.FromJson(skeletonJSON.text);
            }
            catch (System.Exception e)
            {
                Debug.LogError("Error reading skeleton JSON file for SkeletonData asset: " + name + "\n" + e.Message, this);
                return null;
            }
        }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        public Skeleton skeleton;

        public static T NewSpineGameObject<T>(SkeletonDataAsset skeletonDataAsset) where T : SkeletonRenderer
        {
            var component = new GameObject("New Spine GameObject").AddComponent<T>();
            component.skeletonDataAsset = skeletonDataAsset;
            component.Initialize(false);
            return component;
        }

        /// <summary>A skeleton of the asset's data with its initial skin, or null without data.</summary>
        internal static Skeleton Build(SkeletonDataAsset asset, string initialSkinName)
        {
            var data = asset != null ? asset.GetSkeletonData(false) : null;
            if (data == null) return null;
            var skeleton = new Skeleton(data);
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default") skeleton.SetSkin(initialSkinName);
            return skeleton;
        }

        /// <summary>Builds the skeleton from skeletonDataAsset; overwrite rebuilds one already built.</summary>
        public virtual void Initialize(bool overwrite)
        {
            if (skeleton != null && !overwrite) return;
            skeleton = Build(skeletonDataAsset, initialSkinName);
        }

        protected virtual void Awake() { Initialize(false); }
    }

    public class SkeletonAnimation : SkeletonRenderer
    {
        public AnimationState state;

        public AnimationState AnimationState { get { return state; } }

        public static SkeletonAnimation NewSkeletonAnimationGameObject(SkeletonDataAsset skeletonDataAsset)
        {
            return NewSpineGameObject<SkeletonAnimation>(skeletonDataAsset);
        }

        public override void Initialize(bool overwrite)
        {
            if (state != null && !overwrite) return;
            base.Initialize(overwrite);
            state = skeleton != null ? new AnimationState(skeleton.data) : null;
        }

        void Update() { if (state != null) state.Update(Time.deltaTime); }
    }

    /// <summary>Posed by the Animator on its object in the engine; here it holds the skeleton only.</summary>
    [RequireComponent(typeof(Animator))]
    public class SkeletonAnimator : SkeletonRenderer { }

    public class SkeletonGraphic : UnityEngine.UI.MaskableGraphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        Skeleton m_skeleton;
        AnimationState m_state;

        public Skeleton Skeleton { get { Initialize(false); return m_skeleton; } }
        public SkeletonData SkeletonData { get { Initialize(false); return m_skeleton != null ? m_skeleton.data : null; } }
        public AnimationState AnimationState { get { Initialize(false); return m_state; } }

        public static SkeletonGraphic NewSkeletonGraphicGameObject(SkeletonDataAsset skeletonDataAsset, Transform parent)
        {
            var graphic = new GameObject("New Spine GameObject").AddComponent<SkeletonGraphic>();
            graphic.transform.SetParent(parent, false);
            graphic.skeletonDataAsset = skeletonDataAsset;
            graphic.Initialize(false);
            return graphic;
        }

        public void Initialize(bool overwrite)
        {
            if (m_skeleton != null && !overwrite) return;
            m_skeleton = SkeletonRenderer.Build(skeletonDataAsset, initialSkinName);
            m_state = m_skeleton != null ? new AnimationState(m_skeleton.data) : null;
        }

        void Awake() { Initialize(false); }

        void Update() { if (m_state != null) m_state.Update(Time.deltaTime); }
    }
}

namespace Spine.Unity.MeshGeneration
{
    public class MeshAndMaterials { }

    public class SubmeshedMeshInstruction { }
}
