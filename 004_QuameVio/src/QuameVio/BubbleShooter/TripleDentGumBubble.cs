using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter.LevelEditor;
using DG.Tweening;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// A special cone type bubble that adds a new bubble to BL.bubbleQueue when it is
    /// launched or popped if possible. If that queue does not involve additional
    /// an additional bubble, it will pop itself.
    /// </summary>
    public class TripleDentGumBubble : BaseBubble
    {
        [SerializeField]
        private GameObject artPrefab;

        private Animator m_artAnimator;

        // The queue to feed new coneBubbles to. This is only set when the bubble
        // is launched or popped. 
        private BubbleQueue m_bubbleQueue;

        // The most bubbles that the queue can have at any one time. If the queue already has
        // this many bubbles, and another one is added, the bubble will turn into a normal bubble. 
        private const int maxAllowedOnQueue = 2;

        /// <summary>
        /// Static, so it counts gum bubbles in flight across every instance. The queue is only
        /// repositioned when the last one lands.
        /// </summary>
        private static int inTransitCount { get; set; }

        // Whether this bubble is counted in inTransitCount.
        private bool m_inTransit;

        /// <summary>
        /// Takes this bubble out of inTransitCount once, when it lands or when it is disabled,
        /// which stops its flight.
        /// </summary>
        private void EndTransit()
        {
            if (m_inTransit)
            {
                m_inTransit = false;
                --inTransitCount;
            }
        }

        private void OnDisable()
        {
            EndTransit();
        }

        public void ResolveDependency(BubbleQueue bubbleQueue)
        {
            m_bubbleQueue = bubbleQueue;
        }

        public override void Activate()
        {
            List<BubbleDistance> superConnectedBubbles = GetConnectedBubblesWithSameType(this);

            // Three or more connected bubbles of this type, counting itself, are a match.
            bool isSuperMatch = superConnectedBubbles.Count >= 3;

            if (isSuperMatch)
            {
                float startDelay = 0;
                float delayBetween = 0.1f;

                foreach (BubbleDistance bd in superConnectedBubbles)
                {
                    bd.bubble.wasPoppedBy = PopCondition.Match;
                    // Pops spread outward from this bubble, 0.1s per step. For example, a neighbor
                    // two steps away pops at 0.2s.
                    bd.bubble.SchedulePop(startDelay + delayBetween * bd.distance, false);
                }
            }

            base.Activate();
        }

        /// <summary>
        /// This is a modified flood fill algorithm from 
        /// https://en.wikipedia.org/wiki/Flood_fill#Stack-based_recursive_implementation_(four-way)
        /// </summary>
        private List<BubbleDistance> GetConnectedBubblesWithSameType(IBubble firstBubble)
        {
            // a list of connected bubbles to return
            List<BubbleDistance> connectedBubbles = new List<BubbleDistance>();

            // a set of bubbles we have already found to make checking faster
            HashSet<IBubble> connectedBubblesSet = new HashSet<IBubble>();

            // A stack of bubbles to check for neighbors
            List<BubbleDistance> bubblesToCheck = new List<BubbleDistance>();

            // a queue of the bubbles in the stack that can be scanned more quickly than using BubbleDistance.bubble
            // This list is parralel to bubblesToCheck
            List<IBubble> bubblesToCheckList = new List<IBubble>();

            // Init flood fill
            bubblesToCheck.Add(new BubbleDistance(firstBubble, 0));
            bubblesToCheckList.Add(firstBubble);

            // Re-use a possible vhs array instead of making a new one every 
            // invocation of VectorHex.GetNeighbors().
            VectorHex[] adjacentVhs = new VectorHex[6];

            // While we can make more bubbles, keep going
            while (bubblesToCheck.Count > 0)
            {
                // Takes items from the front, so the search is breadth-first and each distance is
                // the shortest hop count from the first bubble.
                BubbleDistance tempBubbleDis = bubblesToCheck[0];

                connectedBubbles.Add(tempBubbleDis);
                connectedBubblesSet.Add(tempBubbleDis.bubble);

                bubblesToCheck.RemoveAt(0);
                // Both lists are removed at index 0 together so they stay parallel.
                bubblesToCheckList.RemoveAt(0);

                tempBubbleDis.bubble.Position.GetNeighborsNonAlloc(adjacentVhs);

                foreach (VectorHex adjacentVh in adjacentVhs)
                {
                    if (!board.IsValidGridPosition(adjacentVh))
                        continue;

                    // Only layer 0 is searched. Overlays on other layers never join a match.
                    IBubble neighbor = board.GetCell(adjacentVh.col, adjacentVh.row, 0);

                    // no bubble exists or its a poppable
                    if (neighbor == null)
                        continue;

                    // If the neighbor is not poppable, keep checking in other directions
                    if (!neighbor.isPoppable)
                        continue;

                    // If we have already checked this bubble
                    if (connectedBubblesSet.Contains(neighbor) || bubblesToCheckList.Contains(neighbor))
                        continue;

                    // If this bubble is already scheduled to pop
                    if (neighbor.isScheduledToPop)
                        continue;

                    // If this is a different type, ignore it
                    if (neighbor.bubbleType != bubbleType)
                        continue;

                    // Each neighbor is recorded one step further out than the bubble it was found
                    // from.
                    bubblesToCheck.Add(new BubbleDistance(neighbor, tempBubbleDis.distance + 1));
                    bubblesToCheckList.Add(neighbor);
                }
            }

            return connectedBubbles;
        }

        /// <summary>
        /// Moves itself into the queue or pops itself if there's not room. The queue
        /// caps itself to maxAllowedOnQueue. This function also takes into account 
        /// other cone bubbles in transit. Since there can be none, there's a static
        /// int of how many are in transit.
        /// </summary>
        protected override IEnumerator DropSequenceRoutine()
        {
            if (m_bubbleQueue == null)
                yield break;

            // Example with a cap of 2: no gum in the queue and bubbleCount 2 gives 2 slots, so it
            // flies. One gum in the queue and bubbleCount 1 gives 1 - 1 = 0 slots, so it pops.
            int alreadyInQueue = GetNumberOfThisTypeOnQueue();

            int slotsRemaining = maxAllowedOnQueue - alreadyInQueue;

            if (m_bubbleQueue.bubbleCount < maxAllowedOnQueue)
            {
                slotsRemaining -= (maxAllowedOnQueue - m_bubbleQueue.bubbleCount);
            }

            if (slotsRemaining > 0)
            {
                float elapsedTime = 0;
                inTransitCount++;
                m_inTransit = true;
                // Decide where we are going 

                // There's one space remaining, so we're going to the first slot
                Vector3 targetWorldPosition = m_bubbleQueue.GetPositionOfSpawnPoint(0);

                // Lands behind a gum bubble already in the queue. Otherwise it aims for the first
                // spawn point.
                if (alreadyInQueue > 0 &&
                    m_bubbleQueue.bubbles.Length > alreadyInQueue &&
                    m_bubbleQueue.bubbles[alreadyInQueue - 1] is TripleDentGumBubble)
                {
                    targetWorldPosition = m_bubbleQueue.GetPositionOfSpawnPoint(alreadyInQueue);
                }
                
                //The Position of the m_artAnimator will be the same as the moving arrow
                //when the transition is done. Thus we can base the rest of the Drop(Move) logic
                //based on the m_artAnimator's transition ending.

                IBubble newBubble = m_bubbleQueue.InsertBubbleInQueue(bubbleType);

                if (newBubble == null)
                    LogIt.Error(this, "Unexpected null newBubble");
                else 
                    newBubble.gameObject.transform.position = new Vector3(-999,-999,-999);

                // A zero target is treated as "no spawn point", and the default drop runs instead.
                if (targetWorldPosition == Vector3.zero)
                {
                    // Never saw this happen, but I fear it's possible -- all 2 queues full. 
                    LogIt.Error(this, "Could not find a target");
                    EndTransit();
                    StartCoroutine(base.DropSequenceRoutine());
                    yield break;
                }

                if (m_artAnimator == null)
                    LogIt.Error(this, "null m_artAnimator");
                else
                {
                    m_artAnimator.SetInteger("BubbleState", 2);
                    m_artAnimator.SetTrigger("Reset");
                }

                // Get distance traveled 
                Vector3 upScale = Vector3.Scale(targetWorldPosition - transform.position, Vector3.up);
                transform.DOBlendableLocalMoveBy(upScale, 1.1f).SetEase(Ease.InSine);


                Vector3 rightScale = Vector3.Scale(targetWorldPosition - transform.position, Vector3.right);
                transform.DOBlendableLocalMoveBy(rightScale, 1.1f).SetEase(Ease.InSine);

                elapsedTime = 0;
                // Waits as long as the tween runs. The end position is then snapped exactly in
                // case frame steps overshoot.
                while (elapsedTime < 1.1f)
                {
                    elapsedTime += Time.deltaTime;
                    yield return null;

                    // Stops if the bubble was deactivated mid-flight, without dispatching the
                    // drop-end event.
                    if (!gameObject.activeInHierarchy)
                    {
                        LogIt.Error(this, "Unexpected destruction!");
                        yield break;
                    }
                }

                transform.position = targetWorldPosition;

                if (m_artAnimator != null)
                {
                    m_artAnimator.SetInteger("BubbleState", 3);
                    m_artAnimator.SetTrigger("Reset");
                }

                yield return new WaitForEndOfFrame();
                if (!gameObject.activeInHierarchy)
                {
                    LogIt.Error(this, "Unexpected destroy");
                    yield break;
                }

                // Waits for the landing animation to finish, state 3 on layer 0, before counting
                // this bubble as no longer in transit.
                while (m_artAnimator != null && 
                    (m_artAnimator.IsInTransition(0) || m_artAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f))
                {
                    yield return new WaitForEndOfFrame();

                    if(! gameObject.activeInHierarchy)
                    {
                        LogIt.Error(this, "Unexpected destroy");
                        yield break;
                    }
                }

                EndTransit();

                // Only the last bubble in flight repositions the queue, so earlier landings do not
                // move slots that others are heading for.
                if (inTransitCount <= 0 && m_bubbleQueue != null)
                {
                    m_bubbleQueue.Reposition();
                }
            }
            else // no more room on the queue
            {
                yield return StartCoroutine(PopSequenceRoutine());
            }

            if (!gameObject.activeInHierarchy)
            {
                LogIt.Error(this, "Unexpected destroy");
                yield break;
            }

            DispatchDropEndEvent();
        }

        /// <summary>
        /// Returns an int of how many TripleDentGumBubble bubbles exist in
        /// the queue currently.
        /// </summary>
        private int GetNumberOfThisTypeOnQueue()
        {
            // Returns 0 when there is no queue, which makes the caller treat every slot as free of
            // gum bubbles.
            if (m_bubbleQueue == null || m_bubbleQueue.bubbles == null)
            {
                LogIt.Error(this, "GetNumberOfThisTypeOnQueue could not find bubbles.");
                return 0;
            }

            int cnt = 0;
            foreach (IBubble singleBubble in m_bubbleQueue.bubbles)
            {
                if (singleBubble == null)
                    LogIt.Error(this, "Unexpected null singleBubble in the m_bubbleQueue");
                else if (singleBubble.bubbleType == bubbleType)
                    cnt++;
            }

            return cnt;
        }
        #region Reset
        public override void OnSpawn()
        {
            SetArt(artPrefab, artPlacement);
            m_artAnimator = bubbleArt.GetComponent<Animator>();

            base.OnSpawn();
        }

        public override void OnDespawn()
        {
            // The queue must be injected through ResolveDependency before the bubble is despawned.
            // It is cleared so a pooled instance starts without one.
            Debug.Assert(m_bubbleQueue != null);
            m_bubbleQueue = null;

            base.OnDespawn();
        }
        #endregion
    }
}
