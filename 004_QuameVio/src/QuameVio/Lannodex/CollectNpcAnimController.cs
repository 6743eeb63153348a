/*
 * Drives the visuals of a collection NPC: it sets parameters on a Unity Animator and sends sorting
 * and tint changes to whichever renderer setup the object has. When a SkeletonAnimator is
 * assigned, or found at Start, its MeshRenderer and skeleton take the changes. Otherwise the
 * sorting methods scan child Renderers and fall back to a child SkeletonAnimation, and colour
 * falls back further to a child SpriteRenderer. The walking, celebrating and direction setters
 * look the parameter up first, so controllers without it are left unchanged. SetSkeletonAnimator
 * can swap in a different skeleton and controller at runtime.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using System;

namespace QuameVio.Lannodex
{
    public class CollectNpcAnimController : MonoBehaviour, ICollectionAnimationController
    {
        /// <summary>
        /// Explicit interface member that returns this component's own transform.
        /// </summary>
        Transform ICollectionAnimationController.transform
        {
            get
            {
                return transform;
            }
        }

        [SerializeField] private SkeletonAnimator m_skeletonAnimator;
        [SerializeField] private Animator m_animator;
        [SerializeField] private Graphic m_clickTarget;
        [SerializeField] private Transform m_artScalerRoot;
        [SerializeField] private Transform m_artRoot;

        /// <summary>
        /// Cached on first use by the sorting methods and reused afterwards.
        /// </summary>
        MeshRenderer m_cachedSpineRenderer;
        Renderer[] m_cachedRenderers;
        /// <summary>
        /// Set only by the fallback scan in SetSortingLayer or SetSortingOrder, so SetColor reaches
        /// it only after one of those has run.
        /// </summary>
        SkeletonAnimation m_cachedSkeletonAnimation;

        const string PickedUpParameterName = "PickedUp";
        const string WalkingParameterName = "Walking";
        const string CelebratingParameterName = "RequestFulfilled";
        /// <summary>
        /// The last value given to Direction. The animator only ever receives its quadrant number.
        /// </summary>
        Vector2 m_directionBackingField;

        public Graphic clickTarget
        {
            get { return m_clickTarget; }
            set { m_clickTarget = value; }
        }

        public Transform ArtScalerRoot
        {
            get
            {
                return m_artScalerRoot;
            }
        }

        public Transform ArtRoot
        {
            get
            {
                return m_artRoot;
            }
        }

        public bool pickedUp
        {
            // Reads false when no animator is assigned.
            get { return m_animator && m_animator.GetBool(PickedUpParameterName); }
            set { if(m_animator) m_animator.SetBool(PickedUpParameterName, value); }
        }

        public bool IsWalking
        {
            get
            {
                return m_animator != null && m_animator.GetBool(WalkingParameterName);
            }

            set
            {
                if (m_animator != null)
                {
                    // Scans the controller's parameters so that SetBool is called only when a
                    // Walking parameter exists.
                    for (int i = 0; i < m_animator.parameters.Length; ++i)
                    {
                        if (m_animator.parameters[i].name == WalkingParameterName)
                        {
                            m_animator.SetBool(WalkingParameterName, value);
                            break;
                        }
                    }
                }
            }
        }

        public bool IsCelebrating
        {
            get
            {
                return m_animator != null && m_animator.GetBool(CelebratingParameterName);
            }
            set
            {
                if (m_animator != null && m_animator != null)
                {
                    // Same existence check as IsWalking, here for the RequestFulfilled bool.
                    for (int i = 0; i < m_animator.parameters.Length; ++i)
                    {
                        if (m_animator.parameters[i].name == CelebratingParameterName)
                        {
                            m_animator.SetBool(CelebratingParameterName, value);
                            break;
                        }
                    }
                }
            }
        }

        public Vector2 Direction
        {
            get
            {
                return m_directionBackingField;
            }
            set
            {
                // A change whose squared distance from the stored value is at most float.Epsilon
                // is ignored, so sending the same vector again does nothing.
                if ((this.m_directionBackingField - value).sqrMagnitude <= float.Epsilon)
                    return;

                // Stored even without an animator, so the getter still reports the last value.
                m_directionBackingField = value;

                if (m_animator == null)
                    return;

                for (int i = 0; i < m_animator.parameters.Length; ++i)
                {
                    if (m_animator.parameters[i].name == "Direction")
                    {
                        // Only the quadrant reaches the animator. For example, (0.7, -0.2) and
                        // (0.1, -0.9) both send 1.
                        m_animator.SetInteger("Direction", GetDirectionIntegerForAnimator(this.m_directionBackingField));
                        break;
                    }
                }
            }
        }

        void Start()
        {
            // Start runs after Awake, so calls made before Start without an inspector reference
            // take the fallback paths below.
            if (m_skeletonAnimator == null)
            {
                m_skeletonAnimator = GetComponentInChildren<SkeletonAnimator>();
            }
        }

        int GetDirectionIntegerForAnimator(Vector2 dir)
        {
            // Zero counts as both right and down, so (0, 0) maps to 1. With y pointing up, 1 is
            // right-down, 3 is right-up, 2 is left-up and 4 is left-down.
            bool isRight = dir.x >= 0f;
            bool isDown = dir.y <= 0f;

            if (isRight)
            {
                return isDown ? 1 : 3;
            }
            else
            {
                return isDown ? 4 : 2;
            }
        }

        public void SetSortingLayer(string sortingLayer)
        {
            if (m_skeletonAnimator != null)
            {
                if (m_cachedSpineRenderer == null)
                {
                    // Only the MeshRenderer on the SkeletonAnimator's own object is used.
                    m_cachedSpineRenderer = m_skeletonAnimator.GetComponent<MeshRenderer>();
                }

                if (m_cachedSpineRenderer != null)
                {
                    m_cachedSpineRenderer.sortingLayerName = sortingLayer;
                }
                else
                {
                    LogIt.Error(this, "Unable to find the MeshRenderer attached to m_skeletonAnimator");
                }
            }
            else
            {
                // The child scan runs only while no renderers and no SkeletonAnimation are cached.
                // An object where the scan found nothing is scanned again on the next call.
                if (m_cachedRenderers == null || (m_cachedRenderers != null && m_cachedRenderers.Length == 0))
                {
                    if (m_cachedSkeletonAnimation == null)
                    {
                        m_cachedRenderers = GetComponentsInChildren<Renderer>();
                        m_cachedSkeletonAnimation = GetComponentInChildren<SkeletonAnimation>();
                    }
                }

                if (m_cachedRenderers != null && m_cachedRenderers.Length > 0)
                {
                    // Every Renderer found under this object gets the layer.
                    for (int i = 0; i < m_cachedRenderers.Length; i++)
                    {
                        m_cachedRenderers[i].sortingLayerName = sortingLayer;
                    }
                }
                else if (m_cachedSkeletonAnimation != null)
                {
                    // Reached only when the scan found no Renderers but did find a
                    // SkeletonAnimation.
                    if (m_cachedSpineRenderer == null)
                    {
                        m_cachedSpineRenderer = m_cachedSkeletonAnimation.GetComponent<MeshRenderer>();
                    }

                    if (m_cachedSpineRenderer != null)
                    {
                        m_cachedSpineRenderer.sortingLayerName = sortingLayer;
                    }
                }
                else
                {
                    LogIt.Warn(this, "SetSortingLayer is not having any effect.");
                }
            }
        }

        public void SetSortingOrder(int order)
        {
            // Same lookup and fallback order as SetSortingLayer, applied to sortingOrder.
            if (m_skeletonAnimator != null)
            {
                if (m_cachedSpineRenderer == null)
                {
                    m_cachedSpineRenderer = m_skeletonAnimator.GetComponent<MeshRenderer>();
                }

                if (m_cachedSpineRenderer != null)
                {
                    m_cachedSpineRenderer.sortingOrder = order;
                }
                else
                {
                    LogIt.Error(this, "Unable to find the MeshRenderer attached to m_skeletonAnimator");
                }
            }
            else
            {
                if (m_cachedRenderers == null || (m_cachedRenderers != null && m_cachedRenderers.Length == 0))
                {
                    if (m_cachedSkeletonAnimation == null)
                    {
                        m_cachedRenderers = GetComponentsInChildren<Renderer>();
                        m_cachedSkeletonAnimation = GetComponentInChildren<SkeletonAnimation>();
                    }
                }

                if (m_cachedRenderers != null && m_cachedRenderers.Length > 0)
                {
                    for (int i = 0; i < m_cachedRenderers.Length; i++)
                    {
                        m_cachedRenderers[i].sortingOrder = order;
                    }
                }
                else if (m_cachedSkeletonAnimation != null)
                {
                    if (m_cachedSpineRenderer == null)
                    {
                        m_cachedSpineRenderer = m_cachedSkeletonAnimation.GetComponent<MeshRenderer>();
                    }

                    if (m_cachedSpineRenderer != null)
                    {
                        m_cachedSpineRenderer.sortingOrder = order;
                    }
                }
                else
                {
                    LogIt.Warn(this, "SetSortingLayer is not having any effect.");
                }
            }
        }

        public void SetAlpha(float alpha = 1f)
        {
            if (m_skeletonAnimator != null)
            {
                // Alpha is applied only through a SkeletonAnimator; other setups ignore it.
                m_skeletonAnimator.skeleton.a = alpha;
            }
        }

        public void SetColor(Color tempColor)
        {
            if (m_skeletonAnimator != null)
            {
                m_skeletonAnimator.skeleton.SetColor(tempColor);
            }
            else if (m_cachedSkeletonAnimation != null)
            {
                m_cachedSkeletonAnimation.skeleton.SetColor(tempColor);
            }
            else
            {
                // Last resort: the first SpriteRenderer found under this object.
                var sR = GetComponentInChildren<SpriteRenderer>();
                if (sR != null)
                {
                    sR.color = tempColor;
                }
            }
        }

        public void SetSkeletonAnimator(SkeletonAnimator _skeletonAnimator, RuntimeAnimatorController _animatorController)
        {
            m_skeletonAnimator = _skeletonAnimator;
            // The Animator must be on the same object as the new SkeletonAnimator. Its controller
            // is replaced, so parameter names now come from the given controller.
            m_animator = m_skeletonAnimator.GetComponent<Animator>();
            m_animator.runtimeAnimatorController = _animatorController;
        }

        public void DoAnimation(string animationName)
        {
            if (m_animator != null)
            {
                if (m_animator.parameters != null)
                {
                    // Matches by name only, so a parameter of any type with that name receives
                    // SetTrigger.
                    AnimatorControllerParameter anim = Array.Find<AnimatorControllerParameter>(m_animator.parameters, x => x.name == animationName);
                    if (anim != null)
                    {
                        m_animator.SetTrigger(animationName);
                    }
                }
            }
        }
    }
}
