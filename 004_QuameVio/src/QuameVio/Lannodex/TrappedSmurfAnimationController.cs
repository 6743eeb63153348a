/*
 * Picks a random weighted idle variant for a trapped character. While the Animator's base layer is
 * in its Empty state and not transitioning, it writes a weighted random index into the WhichIdle
 * integer on every physics step.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.Lannodex {
    public class TrappedSmurfAnimationController : MonoBehaviour {
        [SerializeField]
        private Animator m_trappedSmurfAnimator;

        [SerializeField]
        private List<int> idleWeights;

        private void FixedUpdate() {
            if (m_trappedSmurfAnimator) {
                if (!m_trappedSmurfAnimator.IsInTransition(0)) {
                    // Rerolls on every physics step while in Empty, so the chosen index can change
                    // before the Animator leaves that state.
                    if (m_trappedSmurfAnimator.GetCurrentAnimatorStateInfo(0).IsName("Empty")) {
                        m_trappedSmurfAnimator.SetInteger("WhichIdle", GetRandomWeightedIndex());
                    }
                }
            }
        }

        private int GetRandomWeightedIndex() {
            int totalWeight = 0;

            int numIds = idleWeights.Count;
            for (int i = 0; i < numIds; i++) {
                totalWeight += idleWeights[i];
            }
            int accumulatedWeight = 0;
            // Example: weights 1 and 3 total 4, and the integer Range excludes 4. A roll of 0
            // gives index 0, and rolls 1 to 3 give index 1. With no weights, or all weights zero,
            // the roll is 0 and the method returns 0.
            int randomWeightValue = Random.Range(0, totalWeight);
            for (int i = 0; i < numIds; i++) {
                accumulatedWeight += idleWeights[i];
                if (randomWeightValue < accumulatedWeight) {
                    return i;
                }
            }

            return 0;
        }
    }
}
