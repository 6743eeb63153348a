/*
 * Particle pop effect that can steer its particles toward a target transform and raises
 * EffectReachedTarget when they arrive. InitTarget is called after spawning. The handler it
 * subscribes on ParticleTarget2 is removed on the first arrival or on despawn, whichever comes
 * first, so a pooled instance is reused without old subscriptions.
 */
using UnityEngine.UI;
using System;
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class MivilinGenericPopEffectPoolable : ParticleEffectPoolable, IPopEffectPoolable
    {
        public event Action EffectReachedTarget;
        [SerializeField]
        private ParticleSystem m_parentParticleSystem;
        [SerializeField]
        private ParticleTarget2 m_particleTarget;

        /// <summary>
        /// Subscribes to the target on every call and unsubscribes after arrival or on despawn, so calling
        /// this twice before arrival makes the event fire twice.
        /// </summary>
        public void InitTarget(Transform targetTransform)
        {
            if (targetTransform == null)
            {
                m_particleTarget.gameObject.SetActive(false);
            }

            m_particleTarget.TargetAlt = targetTransform;
            m_particleTarget.enabled = true;
            m_particleTarget.Init();
            m_particleTarget.ParticleReachedTarget += ReachedTarget;
        }
        public override void OnSpawn()
        {
            base.OnSpawn(); 
            m_particleTarget.gameObject.SetActive(true);

        }
        public override void OnDespawn()
        {
            base.OnDespawn();
            m_particleTarget.gameObject.SetActive(true);
            m_particleTarget.enabled = false;
            m_particleTarget.ParticleReachedTarget -= ReachedTarget;
        }

        /// <summary>
        /// Forwards the arrival to listeners, then unsubscribes, so further arrivals do not raise
        /// EffectReachedTarget again until InitTarget subscribes anew.
        /// </summary>
        private void ReachedTarget()
        {
            if(EffectReachedTarget != null)
            {
                EffectReachedTarget();
            }
            m_particleTarget.ParticleReachedTarget -= ReachedTarget;

        }
        
    }
}
