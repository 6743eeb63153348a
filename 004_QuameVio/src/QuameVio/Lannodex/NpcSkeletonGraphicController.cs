/*
 * UI counterpart of the SkeletonAnimation controller: exposes a SkeletonGraphic's animation state
 * and skeleton data to the base Spine controller and applies skins.
 */
using Spine;
using Spine.Unity;
using UnityEngine;
using AnimationState = Spine.AnimationState;

namespace QuameVio.Lannodex
{
    public class NpcSkeletonGraphicController : BaseNpcSpineAnimationController
    {
        [SerializeField]
        private SkeletonGraphic m_skeletonGraphic;

        protected override AnimationState animationState
        {
            get { return m_skeletonGraphic.AnimationState; }
        }

        protected override SkeletonData skeletonData
        {
            // Read from the graphic on every access, whereas the world-space controller caches its
            // data in Start.
            get { return m_skeletonGraphic.SkeletonData; }
        }

        public override void SetSkin(string skinName)
        {
            if (m_skeletonGraphic != null)
            {
                m_skeletonGraphic.Skeleton.SetSkin(skinName);
            }
        }
    }
}
