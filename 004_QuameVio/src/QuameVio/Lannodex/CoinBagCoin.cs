using QuameVio.BubbleShooter;
using System;
using System.Collections;
using UnityEngine;

namespace QuameVio.Lannodex
{

    /// <summary>
    /// Represents a coin flying down the field into the hud
    /// </summary>
    public class CoinBagCoin : BasePoolable, IPlacematRepositionable
    {
        /// <summary>
        /// The which bag in the world the coins came from
        /// </summary>
        public int BagId { get; private set; }
        /*
         * 
         * Bag Id is necessary because we may want to have multiple coins exploding from a bag
         * at a time, but flying in at different times and at nonlinear paths.
         * So, we need to set _mCoins on the coin canvas at the rate which they're arriving
         * instead of based on when a deposit of coins occurs.
         * 
         */


        [SerializeField]
        float m_burstMinDistance = 200f;
        [SerializeField]
        float m_burstMaxDistance = 400f;
        [SerializeField]
        float m_burstMinTime = 0.25f;
        [SerializeField]
        float m_burstMaxTime = 0.4f;
        [SerializeField]
        float m_flyToHudTime = 0.8f;

        [SerializeField]
        float m_burstAndFlyOverlapTime = 0.25f;

        [SerializeField]
        ParticleSystem m_trail;

        Transform _mHudTarget;


        event Action<CoinBagCoin> FinishedFlyingToHudCallback;
        void AnnounceFinishedFlyingToHud()
        {
            if (FinishedFlyingToHudCallback != null)
            {
                FinishedFlyingToHudCallback(this);
                FinishedFlyingToHudCallback = null;
            }
        }

        /// <summary>
        /// This is so that in LoadingScreen, we can announce finished flying to HUD event after 
        /// things are initialized, but before the loading screen is faded away. This is so
        /// we don't do the fix cascading scroll thing and so the experience is better in the 
        /// background
        /// 
        /// We use the OnSpawn and OnDespawn events because we don't want to have multiple coroutines
        /// coming and going, or listeners suddenly listening to the same event.
        /// </summary>
        public override void OnSpawn()
        {
            base.OnSpawn();
            LoadingScreen.PreLoadLevelEvent -= AnnounceFinishedFlyingToHud;
            LoadingScreen.PreLoadLevelEvent += AnnounceFinishedFlyingToHud;
        }
        public override void OnDespawn()
        {
            base.OnDespawn();
            LoadingScreen.PreLoadLevelEvent -= AnnounceFinishedFlyingToHud;
            FinishedFlyingToHudCallback = null;
        }
        

        IEnumerator BurstAndFlyToHudRoutine()
        {
            Vector2 direction = UnityEngine.Random.insideUnitCircle.normalized;

            float startTime = Time.time;

            // Time and distance are picked at random per coin, so coins from one bag arrive at
            // different moments.
            float burstDuration = GetBurstTimeLength();
            float burstDistance = GetBurstDistance();

            float burstEndTime = startTime + burstDuration;

            // The fly-in starts before the burst ends, so both motions blend over the overlap. For
            // example, 0.3s burst with 0.25s overlap means the fly-in starts at 0.05s.
            float flyStartTime = burstEndTime - m_burstAndFlyOverlapTime;
            if (flyStartTime < startTime)
            {
                LogIt.Error(this, "burst time was not long enough to overlap.");
                flyStartTime = startTime;
            }

            float flyDuration = m_flyToHudTime;
            float flyEndTime = flyStartTime + flyDuration;
            // The flight must last past burstEndTime; otherwise burst moves after the flight ends
            // would be lost.
            if (flyEndTime < burstEndTime)
            {
                LogIt.Error(this, "fly time was not long enough to cover burst overlap.");
                flyDuration = burstDuration;
                flyEndTime = flyStartTime + flyDuration;
            }


            
            ParticleSystem.MainModule pMain = m_trail.main;
            pMain.simulationSpace = ParticleSystemSimulationSpace.Custom;
            // Trail particles are simulated in the parent's space, so they follow the canvas
            // rather than being left behind in world space.
            pMain.customSimulationSpace = this.transform.parent;
            m_trail.Play();


            float totalBurstDistanceLastFrame = 0f;
            // The burst offset is also added to the flight's start point, so the lerp target-blend
            // keeps the burst's motion during the overlap.
            Vector3 virtualFlightStartPosition = this.transform.position;

            while (Time.time <= flyEndTime)
            {
                if (Time.time <= burstEndTime)
                {
                    float elapsed = Time.time - startTime;
                    float totalCurrentBurstDistance = Interpolate.EaseOutCubic(0f, burstDistance, elapsed, burstDuration);
                    float diffFromLast = totalCurrentBurstDistance - totalBurstDistanceLastFrame;
                    totalBurstDistanceLastFrame = totalCurrentBurstDistance;

                    Vector3 preMove = this.transform.position;
                    // Only the change since last frame is applied, because the fly-in below
                    // overwrites position during the overlap.
                    this.transform.localPosition += (Vector3)(diffFromLast * direction);

                    Vector3 movement = this.transform.position - preMove;

                    virtualFlightStartPosition += movement;
                }

                if (flyStartTime <= Time.time && Time.time <= flyEndTime)
                {
                    float elapsed = Time.time - flyStartTime;
                    float interpolatedTime = Interpolate.EaseInCubic(0f, 1f, elapsed, flyDuration);
                    Vector3 move = Vector3.Lerp(virtualFlightStartPosition, _mHudTarget.position, interpolatedTime);
                    this.transform.position = move;
                }

                yield return null;
            }

            // Snap to the target, since the last frame's lerp may stop short of 1.
            this.transform.position = _mHudTarget.position;

            // The trail stops one frame after the snap, so its final segment reaches the target.
            yield return null;

            m_trail.Stop();
            pMain.simulationSpace = ParticleSystemSimulationSpace.World;


            // Callback fires once at most; it is cleared after firing, and a loading-screen event
            // can fire it early.
            AnnounceFinishedFlyingToHud();
        }

        private float GetBurstDistance()
        {
            // Min and max are sorted, so swapped inspector values still give a valid range.
            float min = Mathf.Min(m_burstMinDistance, m_burstMaxDistance);
            float max = Mathf.Max(m_burstMinDistance, m_burstMaxDistance);
            return UnityEngine.Random.Range(min, max);
        }
        private float GetBurstTimeLength()
        {
            float min = Mathf.Min(m_burstMinTime, m_burstMaxTime);
            float max = Mathf.Max(m_burstMinTime, m_burstMaxTime);
            return UnityEngine.Random.Range(min, max);
        }


        

        public void InitAndFlyToHud(int bagId, Transform hudTargetTransform, Action<CoinBagCoin> reachedHudCallback)
        {
            this.FinishedFlyingToHudCallback = reachedHudCallback;
            this.BagId = bagId;
            this._mHudTarget = hudTargetTransform;

            // The callback and target must be set before the coroutine starts, since it reads
            // _mHudTarget on every frame.
            StartCoroutine(BurstAndFlyToHudRoutine());
        }

        Transform IPlacematRepositionable.transform
        {
            get { return transform; }
        }
    }

}
