/*
 * Glass bubble that, when activated, pops together with every glass bubble connected to it through
 * neighboring cells. Activate gathers the group with a breadth-first search from this bubble. It
 * schedules each member's pop with a delay that grows with its distance, so the group shatters
 * outward. A touch from any non-null bubble before activation triggers Activate.
 */
using System.Collections.Generic;
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class SmurfsGlassBubble : BaseBubble, IHandleBubbleTouchBeforeActivation
    {
        [SerializeField]
        private GameObject m_artPrefab;

        private VectorHex[] m_immediateNeighbors;


        public override void OnSpawn()
        {
            SetArt(m_artPrefab, artPlacement);
            base.OnSpawn();
            if (m_immediateNeighbors == null)
            {
                m_immediateNeighbors = new VectorHex[6];

                for (int i = 0; i < m_immediateNeighbors.Length; i++)
                {
                    m_immediateNeighbors[i] = new VectorHex();
                }
            }
        }
        public override void Activate()
        {
            List<BubbleDistance> connectedGlassBubbles = GetConnectedGlassBubble(this);

            // The search puts this bubble itself in the list at distance 0, so the list is
            // non-empty whenever this bubble is poppable. Delays grow 0.1 seconds per step, so a
            // bubble two cells away pops after 0.2 seconds.
            if (connectedGlassBubbles.Count >= 1)
            {
                m_wasPoppedBy = PopCondition.Match;

                float initialDelay = 0f;
                float subsequentDelay = 0.1f;

                foreach (BubbleDistance connection in connectedGlassBubbles)
                {
                    connection.bubble.wasPoppedBy = PopCondition.Match;
                    connection.bubble.SchedulePop(initialDelay + (subsequentDelay * connection.distance), false);
                }
            }

            base.Activate();
        }

        protected virtual List<BubbleDistance> GetConnectedGlassBubble(IBubble firstBubble)
        {
            List<BubbleDistance> connectedMivilinBubbles = new List<BubbleDistance>();
            HashSet<IBubble> checkedBubbles = new HashSet<IBubble>();
            // CheckQueue is used first in, first out, and matchQueue is kept in step with it so a
            // bubble already waiting is not queued twice. checkedBubbles holds the bubbles already
            // visited. An unpoppable start bubble gives an empty list.
            List<BubbleDistance> CheckQueue = new List<BubbleDistance>();
            List<IBubble> matchQueue = new List<IBubble>();

            if (firstBubble.isPoppable == false)
            {
                return connectedMivilinBubbles;
            }

            CheckQueue.Add(new BubbleDistance(firstBubble, 0));
            matchQueue.Add(firstBubble);

            VectorHex[] neighborIndexArray = new VectorHex[6];
            int bubbleDistance;
            while (CheckQueue.Count > 0)
            {
                BubbleDistance checkBubble = CheckQueue[0];
                connectedMivilinBubbles.Add(checkBubble);

                checkedBubbles.Add(checkBubble.bubble);
                CheckQueue.RemoveAt(0);
                matchQueue.RemoveAt(0);

                checkBubble.bubble.Position.GetNeighborsNonAlloc(neighborIndexArray);
                foreach (VectorHex neighborIndex in neighborIndexArray)
                {
                    // Skipped neighbors are invalid positions, empty cells, unpoppable bubbles,
                    // bubbles already visited or queued, and bubbles already scheduled to pop. Of
                    // the rest, only glass bubbles extend the search, one step further than the
                    // bubble they were found from.
                    if (board.IsValidGridPosition(neighborIndex) == false)
                    {
                        continue;
                    }

                    IBubble neighbor = board.GetCell(neighborIndex.col, neighborIndex.row);
                    if (neighbor == null)
                    {
                        continue;
                    }

                    if (neighbor.isPoppable == false)
                    {
                        continue;
                    }

                    if (checkedBubbles.Contains(neighbor) || matchQueue.Contains(neighbor))
                    {
                        continue;
                    }

                    if (neighbor.isScheduledToPop)
                    {
                        continue;
                    }

                    if (neighbor is SmurfsGlassBubble)
                    {
                        bubbleDistance = checkBubble.distance + 1;
                        CheckQueue.Add(new BubbleDistance(neighbor, bubbleDistance));
                        matchQueue.Add(neighbor);
                    }
                }
            }

            return connectedMivilinBubbles;
        }
        public void OnBubbleTouchBeforeActivation(IBubble bubble)
        {
            if (bubble != null)
            {
                Activate();
            }
        }

    }
}
