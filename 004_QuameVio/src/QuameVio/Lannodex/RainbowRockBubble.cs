/*
 * Defines a bubble that, when activated, pops itself and clears the same-color groups that touch
 * it. For each neighbor with color, a breadth-first flood fill gathers the connected poppable
 * bubbles of that color and schedules each one later the farther it is. A neighboring bubble of
 * the same type gets a chaining pop. Being touched by a thrown bubble, or being next to a bubble
 * scheduled by a color match, starts the same chain, with m_startTime carrying the delay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QuameVio.BubbleShooter;
using DG.Tweening;

namespace QuameVio.Lannodex
{
    public class RainbowRockBubble : BaseBubble, IHandleBubbleTouchBeforeActivation, IHandleAdjacentBubbleScheduledToPop
    {

        [SerializeField]
        private GameObject m_artPrefab;

        /// <summary>
        /// Base delay in seconds for this bubble's own pop and for its triggered pops. Set to 0 on
        /// a direct touch, and to the neighbor's delay plus 0.1 when a neighboring match triggers
        /// it.
        /// </summary>
        private float m_startTime;
        [SerializeField]
        private float m_delay = 0.5f;
        /// <summary>
        /// Marks itself as a match pop and schedules its own pop at m_startTime before it schedules
        /// anything around it. It then handles each valid neighbor cell and each bubble there that
        /// isn't already scheduled.
        /// </summary>
        public override void Activate()
        {
            wasPoppedBy = PopCondition.Match;
            SchedulePop(m_startTime, false);

            VectorHex[] neighbors = new VectorHex[6] { new VectorHex(), new VectorHex(), new VectorHex(), new VectorHex(), new VectorHex(), new VectorHex() };

            VectorHex hex = VectorHex.FromColumnRowCoordinates(col, row);
            VectorHex.GetNeighborsNonAlloc(hex, neighbors);
            foreach (VectorHex neighbor in neighbors)
            {
                if (!board.IsValidGridPosition(neighbor))
                    continue;

                List<IBubble> bubblesAtCoordinate = board.GetCells(neighbor);
                if (bubblesAtCoordinate != null && bubblesAtCoordinate.Count > 0)
                {
                    for (int i = 0; i < bubblesAtCoordinate.Count; i++)
                    {
                        IBubble bubble = bubblesAtCoordinate[i];

                        if (bubble == null)
                            continue;

                        if (bubble.isScheduledToPop)
                            continue;

                        // Pops start at m_startTime + m_delay and add 0.1 s for each step of flood
                        // distance. With start 0 and delay 0.5, the touching neighbor pops at 0.5
                        // and a bubble three steps further pops at 0.8.
                        float popDelayStep = .1f;
                        float activationPopStartTime = m_startTime + m_delay;
                        if (bubble.bubbleColorMask.HasColor())
                        {
                            if (bubble.bubbleColorMask.IsSingleColor())
                            {
                                // A single-color neighbor floods on its own mask. The neighbor
                                // itself comes back at distance 0.
                                List<BubbleDistance> connectedBubbles = GetConnectedBubblesWithSameColor(bubble, bubble.bubbleColorMask);
                                foreach (BubbleDistance bd in connectedBubbles)
                                {
                                    bd.bubble.wasPoppedBy = PopCondition.Match;
                                    bd.bubble.SchedulePop(activationPopStartTime + popDelayStep * bd.distance, false);
                                }
                            }
                            else
                            {
                                // A multi-color neighbor floods once for each of its colors. A
                                // bubble reached by more than one flood keeps its larger distance,
                                // so it pops at the later of its times.
                                Dictionary<IBubble, BubbleDistance> combinedConnectedBubbles = new Dictionary<IBubble, BubbleDistance>();
                                var colors = bubble.bubbleColorMask.GetEnumerable();
                                foreach (var color in colors)
                                {
                                    List<BubbleDistance> connectedBubbles = GetConnectedBubblesWithSameColor(bubble, color);
                                    foreach (BubbleDistance bd in connectedBubbles)
                                    {
                                        if (combinedConnectedBubbles.ContainsKey(bd.bubble))
                                        {
                                            combinedConnectedBubbles[bd.bubble].distance = (Mathf.Max(combinedConnectedBubbles[bd.bubble].distance, bd.distance));
                                        }
                                        else
                                        {
                                            combinedConnectedBubbles.Add(bd.bubble, bd);
                                        }
                                    }
                                }
                                foreach (var bd in combinedConnectedBubbles)
                                {
                                    BubbleDistance cbBubble = bd.Value;
                                    cbBubble.bubble.wasPoppedBy = PopCondition.Match;
                                    cbBubble.bubble.SchedulePop(activationPopStartTime + popDelayStep * cbBubble.distance, false);
                                }
                            }
                        }
                        else if (bubble.bubbleType == this.bubbleType)
                        {
                            // A neighboring bubble of the same type pops one step after the base
                            // time with chaining on, unlike the color pops.
                            bubble.SchedulePop(activationPopStartTime + popDelayStep, true);
                        }
                    }
                }
            }
            base.Activate();
        }


        /// <summary>
        /// Breadth-first search from firstBubble. openList is a FIFO queue of bubbles with their
        /// hop distance, openListBubbles mirrors it for membership tests, and closedSet holds
        /// bubbles already visited. It returns every reached bubble with its distance, starting
        /// with firstBubble at 0. If firstBubble has no color or isn't poppable, it returns an
        /// empty list.
        /// </summary>
        List<BubbleDistance> GetConnectedBubblesWithSameColor(IBubble firstBubble, BubbleColorMask testColor)
        {
            List<BubbleDistance> matchingBubbles = new List<BubbleDistance>();

            HashSet<IBubble> closedSet = new HashSet<IBubble>();
            List<BubbleDistance> openList = new List<BubbleDistance>();
            List<IBubble> openListBubbles = new List<IBubble>();

            if (!firstBubble.bubbleColorMask.HasColor())
                return matchingBubbles;

            if (!firstBubble.isPoppable)
                return matchingBubbles;

            // The first bubble goes in without a testColor check, because it is the origin of the
            // fill. Only the bubbles added after it are filtered by color.
            openList.Add(new BubbleDistance(firstBubble, 0));
            openListBubbles.Add(firstBubble);

            // A single six-slot buffer is refilled for each visited bubble, so the loop allocates
            // no new neighbor array.
            VectorHex[] neighbors = new VectorHex[6] { new VectorHex(), new VectorHex(), new VectorHex(), new VectorHex(), new VectorHex(), new VectorHex() };

            while (openList.Count > 0)
            {
                BubbleDistance currentBubble = openList[0];

                matchingBubbles.Add(currentBubble);

                closedSet.Add(currentBubble.bubble);

                // Items are taken from the front, so bubbles come out in order of distance and
                // each distance is the fewest steps from the origin.
                openList.RemoveAt(0);
                openListBubbles.RemoveAt(0);

                currentBubble.bubble.Position.GetNeighborsNonAlloc(neighbors);
                foreach (VectorHex neighbor in neighbors)
                {
                    if (!board.IsValidGridPosition(neighbor))
                        continue;

                    List<IBubble> bubblesAtCoordinate = board.GetCells(neighbor);
                    if (bubblesAtCoordinate != null && bubblesAtCoordinate.Count > 0)
                    {
                        for (int i = 0; i < bubblesAtCoordinate.Count; i++)
                        {
                            IBubble neighborBubble = bubblesAtCoordinate[i];
                            if (neighborBubble == null)
                                continue;

                            if (!neighborBubble.isPoppable)
                                continue;

                            if (closedSet.Contains(neighborBubble))
                                continue;

                            // Skips bubbles already queued, so a bubble next to two visited
                            // bubbles is added only once, at its first and smallest distance.
                            if (openListBubbles.Contains(neighborBubble))
                                continue;

                            // Bubbles already scheduled to pop are neither counted nor searched
                            // through, so a group already popping splits the fill.
                            if (neighborBubble.isScheduledToPop)
                                continue;

                            if (!neighborBubble.bubbleColorMask.IsColor(testColor))
                                continue;

                            openList.Add(new BubbleDistance(neighborBubble, currentBubble.distance + 1));
                            openListBubbles.Add(neighborBubble);
                        }
                    }
                }
            }

            return matchingBubbles;
        }

        /// <summary>
        /// A direct touch resets the base delay to 0 and schedules this bubble's own pop at once,
        /// with chaining on.
        /// </summary>
        public void OnBubbleTouchBeforeActivation(IBubble bubble)
        {
            if (isPopped || isDropped)
                return;
            m_startTime = 0f;
            SchedulePop(0f, true);
        }

        /// <summary>
        /// Reacts only to neighbors scheduled by a match, and only while this bubble isn't popped,
        /// dropped or already scheduled. Because Activate schedules this bubble before its
        /// neighbors, a bubble already triggered is ignored here.
        /// </summary>
        public void OnAdjacentBubbleScheduledToPop(IBubble bubble, float delay)
        {
            if (bubble.wasPoppedBy != PopCondition.Match) // this will keep us from getting into some kind of weird infinite loop
            {
                return;
            }
            if (isPopped || isDropped || isScheduledToPop)
            {
                return;
            }
            // Starts 0.1 s after the neighbor's pop. A neighbor at 0.5 gives a start of 0.6, so
            // the color pops this bubble causes begin at 0.6 + m_delay.
            m_startTime = delay + 0.1f;
            Activate();
        }

        public override void OnSpawn()
        {
            SetArt(m_artPrefab, artPlacement);
            base.OnSpawn();
        }

    }
}
