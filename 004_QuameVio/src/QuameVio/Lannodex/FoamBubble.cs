/*
 * Defines a fragile bubble that pops when a thrown bubble sweeps through it. The thrown bubble and
 * its last position live in static fields shared by all foam bubbles: OnBubbleThrown sets them,
 * OnBubbleLanded and OnTurnEnd clear them, and FixedUpdate reads them. In each physics step, the
 * first active foam bubble to run FixedUpdate casts a circle of the board's cell radius from the
 * last position to the current one and pops every foam bubble the cast hits. It then records the
 * new position and step time, so the other instances skip that step.
 */
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// This is an instance of IBubble that has it's properties and behavior changed.
    /// Foam bubbles are fragile and pop if any bubble hits them.
    /// </summary>
    public class FoamBubble : BaseBubble, IHandleBubbleThrown, IHandleTurnEnd, IHandleBubbleLanded
    {
        #region Fields 
        /// <summary>
        /// The prefab that is the foam bubble.
        /// </summary>
        [SerializeField]
        private GameObject m_artPrefab;
        #endregion Fields

        #region Private Static Variables
        /// <summary>
        /// Static, so one throw is tracked once for all foam bubbles; null means no throw is in
        /// flight.
        /// </summary>
        private static IBubble m_thrownBubble;
        /// <summary>
        /// Fixed time of the last sweep; instances whose FixedUpdate runs later in the same physics
        /// step see Time.fixedTime equal to this and skip.
        /// </summary>
        private static float m_lastFixedTime;
        /// <summary>
        /// Start point of the next sweep; null between throws.
        /// </summary>
        private static Vector3? m_lastThrownBubblePosition;
        #endregion Private Static Variables

        #region Private Static Fields
        /// <summary>
        /// Shared hit buffer for the non-allocating cast, sized for 25 hits.
        /// </summary>
        private static RaycastHit2D[] m_results = new RaycastHit2D[25];
        #endregion Private Static Fields

        #region IBubbleSpawnEvent Overrides
        /// <summary>
        /// This happens after the bubble is instantiated.
        /// </summary>
        public override void OnSpawn()
        {
            base.OnSpawn();
            // Art is set only after the base spawn logic has run.
            SetArt(m_artPrefab, artPlacement);
        }
        #endregion IBubbleSpawnEvent Overrides

        #region MonoBehaviour Overrides
        private void Update()
        {
            // While the bubble is live, its layer is forced back to 0 every frame; the sweep's
            // layer mask of 1 selects only that layer. Popped, scheduled or dropped bubbles are
            // left alone.
            if (isPopped || isScheduledToPop || isDropped)
            {
                return;
            }
            gameObject.layer = 0;
        }

        private void FixedUpdate()
        {
            if (isPopped || isScheduledToPop || isDropped || gameObject == null)
            {
                return;
            }
            gameObject.layer = 0;

            // All of these must hold for a sweep; the fixedTime check limits the sweep to one run
            // per physics step across all instances.
            if (m_thrownBubble != null &&
                m_thrownBubble.gameObject != null &&
                Time.fixedTime > m_lastFixedTime &&
                m_thrownBubble.gameObject.transform != null &&
                board != null
            )
            {
                // With no previous position there is nothing to sweep, but the position is still
                // recorded below.
                if (m_lastThrownBubblePosition != null)
                {
                    int layerMask = 1;
                    // Assigning the Vector3 difference to a Vector2 drops z; from (0,0) to (0,1.5)
                    // the cast goes straight up for 1.5 units.
                    Vector2 displacement = m_thrownBubble.gameObject.transform.position - m_lastThrownBubblePosition.Value;

                    // A bubble that has not moved since the last step casts nothing.
                    if (displacement != Vector2.zero)
                    {
                        int castResults = Physics2D.CircleCastNonAlloc((Vector2) m_lastThrownBubblePosition.Value, board.cellRadius,
                            displacement, m_results, displacement.magnitude, layerMask);
                        if (castResults > m_results.Length)
                        {
                            m_results = new RaycastHit2D[castResults];
                            castResults = Physics2D.CircleCastNonAlloc((Vector2) m_lastThrownBubblePosition.Value,
                                board.cellRadius, displacement, m_results, displacement.magnitude, layerMask);
                        }

                        // Every hit that carries a FoamBubble component is popped, not only this
                        // instance.
                        for (int i = 0; i < castResults; i++)
                        {
                            FoamBubble foamBubble = m_results[i].transform == null ? null : m_results[i].transform.GetComponent<FoamBubble>();
                            if (foamBubble == null)
                            {
                                continue;
                            }
                            foamBubble.Pop();
                        }
                    }
                }

                // Recorded whether or not a cast ran, so the next step sweeps only the new
                // movement.
                m_lastThrownBubblePosition = m_thrownBubble.gameObject.transform.position;
                m_lastFixedTime = Time.fixedTime;
            }
        }
        #endregion MonoBehaviour Overrides

        #region IHandleBubbleThrown Implementation
        /// <summary>
        /// Tells us if a bubble is thrown during gameplay.
        /// </summary>
        public void OnBubbleThrown(IBubble bubble)
        {
            // The start position seeds the first sweep; any instance handling this overwrites the
            // shared state.
            m_thrownBubble = bubble;
            m_lastThrownBubblePosition = bubble.gameObject.transform.position;
        }
        #endregion IHandleBubbleThrown Implementation

        #region IHandleBubbleLanded Implementation
        /// <summary>
        /// Tells us if a bubble landed during gameplay.
        /// </summary>
        public void OnBubbleLanded(IBubble bubble)
        {
            // Clearing the thrown bubble stops further sweeps until the next throw.
            m_thrownBubble = null;
            m_lastThrownBubblePosition = null;
        }
        #endregion IHandleBubbleLanded Implementation

        #region IHandleTurnEnd Implementation
        /// <summary>
        /// Tells us if a turn ended.
        /// </summary>
        public void OnTurnEnd()
        {
            // Turn end clears the same state, so a throw that never reports landing stops sweeping
            // too.
            m_thrownBubble = null;
            m_lastThrownBubblePosition = null;
        }
        #endregion IHandleTurnEnd Implementation
    }
}
