/*
 * Foam bubble that is popped when a thrown bubble sweeps through it. All instances share the
 * thrown bubble, its last position, the last physics time handled and a hit buffer, so within one
 * physics step only the first live foam bubble to run FixedUpdate casts, and that cast pops every
 * foam bubble it touches. OnBubbleThrown starts tracking; landing and turn end stop it, and
 * enabling any instance clears the tracked bubble.
 */
using UnityEngine;
using QuameVio.Lannodex;

namespace QuameVio.BubbleShooter {
    public class FoamBubble : BaseBubble
        , IHandleBubbleThrown, IHandleTurnEnd, IHandleBubbleLanded, IHandleTurnStart {
        [SerializeField] private GameObject m_artPrefab;

        private static IBubble m_thrownBubble;
        private static float m_lastFixedTime = 0f;
        private static Vector3? m_lastThrownBubblePosition = null;
	
        public override void OnSpawn()
        {
            base.OnSpawn();
            SetArt(m_artPrefab, artPlacement);
        }

        private void FixedUpdate() {

            // A popped, scheduled or dropped foam bubble returns before the time gate, leaving the
            // sweep to another instance.
            if (isPopped || isScheduledToPop || isDropped) {
                return;
            }
            
            if (m_thrownBubble == null) {
                return;
            }

            if (m_thrownBubble.gameObject == null) {
                return;
            }

            if (!m_thrownBubble.gameObject) {
                return;
            }
            
            if (board == null) {
                return;
            }

            if(m_results == null) {
                m_results = new RaycastHit2D[25];
            }

            // Later instances in the same step find m_lastFixedTime equal and skip. The cast
            // covers the path from the previous step's position to the current one, one cell
            // radius wide, and at most 25 hits fit in the buffer.
            if (Time.fixedTime > m_lastFixedTime) {
                if (m_lastThrownBubblePosition.HasValue) {
                    // Mask 1 selects layer 0 only, the layer OnTurnStart puts each foam bubble on.
                    const int layerMask = 1;
		            
                    Vector2 distanceVec = m_thrownBubble.gameObject.transform.position - m_lastThrownBubblePosition.Value;

                    if (distanceVec != Vector2.zero) {
                        int results = Physics2D.CircleCastNonAlloc(m_lastThrownBubblePosition.Value, board.cellRadius, distanceVec, m_results, distanceVec.magnitude, layerMask);
                        for (int i = 0; i < results; i++) {
                            if (!m_results[i].collider)
                                continue;
			                
                            FoamBubble foamBubble = m_results[i].collider.GetComponent<FoamBubble>();
			                
                            if (foamBubble == null) {
                                continue;
                            }

                            foamBubble.Pop();
                        }
                    }
                }

                m_lastThrownBubblePosition = m_thrownBubble.gameObject.transform.position;
                m_lastFixedTime = Time.fixedTime;
            }
        }

        public void OnBubbleThrown(IBubble bubble) {
            m_thrownBubble = bubble;
            m_lastThrownBubblePosition = bubble.gameObject.transform.position;
        }

        public void OnBubbleLanded(IBubble bubble) {
            m_thrownBubble = null;
            m_lastThrownBubblePosition = null;
        }

        public void OnTurnEnd() {
            m_thrownBubble = null;
            m_lastThrownBubblePosition = null;
        }

        public void OnTurnStart() {
            if(this.gameObject != null)
                this.gameObject.layer = 0;
        }

        private void OnEnable() {
            m_thrownBubble = null;
        }
        
        private static RaycastHit2D[] m_results = new RaycastHit2D[25];
    }
}
