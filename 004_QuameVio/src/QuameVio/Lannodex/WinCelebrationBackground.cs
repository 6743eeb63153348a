/*
 * Drives the win celebration visuals for each bubble shooter that the initializer creates. It
 * listens to the shooter's win and bonus fireworks events: on a win it replaces any earlier effect
 * instance with a new one, plays the level complete animation and turns the scrim on; on bonus
 * fireworks it turns the scrim on for m_bonusFireworksDuration seconds. Boss shooters get the
 * effect and animation but never the scrim, which is an Animator bool named by m_scrimOnParameter.
 */
using System.Collections;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class WinCelebrationBackground : MonoBehaviour {
        [SerializeField]
        private SmurfGameInitializer m_gameInitializer;

        [SerializeField]
        private Animator m_scrimAnimator;

        [SerializeField]
        private string m_scrimOnParameter = "on";

        [SerializeField]
        private GameObject m_winEffectPrefab;

        [SerializeField]
        private AnimatorOneShotAnimation levelCompleteEffect;

        [SerializeField]
        private float m_bonusFireworksDuration = 2f;

        private SmurfsActualGame m_game;
        private bool m_listenedToGame = false;
        private SmurfsBubbleShooter m_bubbleShooter;
        private GameObject m_existingEffect;

        void OnEnable() {
            m_gameInitializer.BubbleShooterInstantiated += HandleBubbleShooterInstantiated;
        }

        void OnDisable() {
            m_gameInitializer.BubbleShooterInstantiated -= HandleBubbleShooterInstantiated;
        }

        /// <summary>
        /// Removing the win handler before adding it keeps it from being attached twice if the same
        /// shooter is reported again.
        /// </summary>
        private void HandleBubbleShooterInstantiated(QuameVio.BubbleShooter.BubbleShooter newBubbleShooter) {
            this.m_bubbleShooter = newBubbleShooter as SmurfsBubbleShooter;
            this.m_bubbleShooter.WinEventStart -= HandleWinEventStart;
            this.m_bubbleShooter.WinEventStart += HandleWinEventStart;

            this.m_bubbleShooter.BonusFireworksStartedEvent += HandleBonusFireworksStarted;
        }

        void HandleBonusFireworksStarted() {
            if (this.m_bubbleShooter is BossBubbleShooter) {
                return;
            }

            // Stopping coroutines cancels a pending turn-off from an earlier fireworks event, so
            // the scrim stays on for the full duration counted from the latest event; with 2 s and
            // a second event at 1.5 s, it turns off at 3.5 s.
            StopAllCoroutines();
            TurnOnScrim();
            StartCoroutine(ScrimTurnOffTimerRoutine());
        }

        IEnumerator ScrimTurnOffTimerRoutine() {
            yield return new WaitForSeconds(m_bonusFireworksDuration);
            TurnOffScrim();
        }

        /// <summary>
        /// Detaches from the last shooter only; the initializer subscription is removed in
        /// OnDisable.
        /// </summary>
        void OnDestroy() {
            if (this.m_bubbleShooter != null) {
                this.m_bubbleShooter.WinEventStart -= HandleWinEventStart;
                this.m_bubbleShooter.BonusFireworksStartedEvent -= HandleBonusFireworksStarted;
            }
        }

        private void HandleWinEventStart() {
            // Stopping coroutines here keeps a running fireworks timer from turning off the scrim
            // that the win turns on below.
            StopAllCoroutines();
            DestroyExistingEffect();
            InstantiateEffect();
            levelCompleteEffect.Play();

            if (this.m_bubbleShooter is BossBubbleShooter) {
                return;
            }

            TurnOnScrim();
        }

        private void TurnOnScrim() {
            m_scrimAnimator.SetBool(m_scrimOnParameter, true);
        }

        private void TurnOffScrim() {
            m_scrimAnimator.SetBool(m_scrimOnParameter, false);
        }

        private void InstantiateEffect() {
            // Parented under this object, with scale and position reset so the effect sits at the
            // parent's origin at scale 1, whatever the prefab stores.
            m_existingEffect = Instantiate(m_winEffectPrefab, this.transform);
            m_existingEffect.transform.localScale = Vector3.one;
            m_existingEffect.transform.localPosition = Vector3.zero;
        }

        private void DestroyExistingEffect() {
            if (m_existingEffect != null) {
                Destroy(m_existingEffect);
                m_existingEffect = null;
            }
        }
    }
}
