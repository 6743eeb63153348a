/*
 * Supplies a world-space SkeletonAnimation's animation state and skeleton data to the Spine NPC
 * base controller, and applies skins to its skeleton.
 */
using Spine;
using Spine.Unity;
using UnityEngine;
using AnimationState = Spine.AnimationState;

namespace QuameVio.Lannodex
{
    public class NpcSkeletonAnimationController : BaseNpcSpineAnimationController
    {
        [SerializeField]
        private SkeletonAnimation m_skeletonAnimation;

        protected override AnimationState animationState
        {
            get { return m_skeletonAnimation.AnimationState; }
        }

        protected override SkeletonData skeletonData
        {
            get { return m_skelData; }
        }

        /// <summary>
        /// Cached in Start. It stays null before Start runs, and also when no SkeletonAnimation is
        /// assigned.
        /// </summary>
        private  SkeletonData m_skelData;

        private void Start()
        {
            if (m_skeletonAnimation != null)
            {
                m_skelData = m_skeletonAnimation.skeletonDataAsset.GetSkeletonData(true);
            }
        }

        public override void SetSkin(string skinName)
        {
            if(m_skeletonAnimation)
                m_skeletonAnimation.skeleton.SetSkin(skinName);
        }
    }
}
