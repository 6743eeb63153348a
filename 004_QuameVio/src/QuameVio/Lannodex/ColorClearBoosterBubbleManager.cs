/*
 * Runs the color-clear booster when it lands: it picks the bubbles on the board to pop or activate
 * and schedules them. OnBubbleLandedOnBoard drives the steps in order. First,
 * CalculateBubblesToPop stores the hit bubble's type and color in fields, reading through any
 * overlay cell at the hit position. It then asks a decider delegate, chosen by that type, about
 * every board cell. StartPoppingBubbles schedules each chosen bubble with a delay that grows with
 * its hex distance from the landing spot, and Finish resets the fields. The deciders read those
 * shared fields, so they are only valid between CalculateBubblesToPop and Finish.
 */
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex.Bubbles;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class ColorClearBoosterBubbleManager : IBubbleManager
    {
        /// <summary>
        /// Copied from board.lastOccupiedRow; together with m_maxDistance it sets the lowest row
        /// that ShouldPop considers.
        /// </summary>
        private int m_lastRowOnBoard;
        /// <summary>
        /// Buffer passed by ref to GetAllCellsNonAlloc and reused; the count that call returns, not
        /// the array length, says how many entries are valid.
        /// </summary>
        private IBubble[] m_tempBubbles;
        private int m_popDistance;
        /// <summary>
        /// Hex position of the hit bubble, used as the origin for every pop delay.
        /// </summary>
        private VectorHex m_landPosition;
        /// <summary>
        /// Compared by bitwise AND, so a bubble matches if it shares any color bit with this mask.
        /// </summary>
        private BubbleColorMask m_hitBubbleColor;
        /// <summary>
        /// Key into m_popDecidersBasedOnHitBubble; null before a calculation and after Finish,
        /// which ShouldPop treats as an error.
        /// </summary>
        private System.Type m_hitBubbleType;
        private IBubble m_hitBubble;
        private float m_nextPopTime;
        private int m_maxDistance;
        private bool m_activelyPopping;
        /// <summary>
        /// Positions of CoverBubble cells, refilled on each calculation; plain colored bubbles at
        /// these positions are kept.
        /// </summary>
        private readonly HashSet<VectorHex> m_coverPositions;
        /// <summary>
        /// Keyed by exact Type, so a subclass of a listed type is not found and ShouldPop logs it
        /// as unknown.
        /// </summary>
        private readonly Dictionary<System.Type, PopDeciderBasedOnHitBubble> m_popDecidersBasedOnHitBubble;
        /// <summary>
        /// Pop effect prefab per color, taken from the thrown bucket; multicolor bubbles look up
        /// the colorless entry.
        /// </summary>
        private Dictionary<BubbleColorMask, ColorGameObjectPair> m_popEffectsBasedOnColor;

        public enum PopDecision
        {
            /// <summary>
            /// Being the first member, this is the enum's default value, so an unset decision reads
            /// as Unknown and is never scheduled.
            /// </summary>
            Unknown,
            DoNotPop,
            PopWithoutActivate,
            ActivateInsteadOfPop,
        }

        public struct BubbleWithPopDecision
        {
            public IBubble bubble;
            public PopDecision popDecision;

            public BubbleWithPopDecision(IBubble _bubble, PopDecision _popDecision)
            {
                bubble = _bubble;
                popDecision = _popDecision;
            }
        }

        /// <summary>
        /// Filled by CalculateBubblesToPop, extended with the thrown bucket, then cleared in
        /// Finish.
        /// </summary>
        public List<BubbleWithPopDecision> bubblesToPop = new List<BubbleWithPopDecision>();

        public ColorClearBoosterBubbleManager()
        {
            // Each entry picks the rule from the hit bubble's type: match by color, pop the same
            // exact type, activate the same exact type, the primed rule, or the bucket only. A hit
            // type missing here still lets the thrown bucket pop, because it is added separately.
            m_popDecidersBasedOnHitBubble = new Dictionary<System.Type, PopDeciderBasedOnHitBubble>();
            m_popDecidersBasedOnHitBubble[typeof(ColoredBubble)] = PopDeciderForColoredBubble;
            m_popDecidersBasedOnHitBubble[typeof(ButterflyBubble)] = PopDeciderForColoredBubble;
            m_popDecidersBasedOnHitBubble[typeof(WoodBubble)] = PopDeciderPopSameTypeOfBubble;
            m_popDecidersBasedOnHitBubble[typeof(CoverBubble)] = PopDeciderPopSameTypeOfBubble;
            m_popDecidersBasedOnHitBubble[typeof(SpikeBubble)] = PopDeciderPopSameTypeOfBubble;
            m_popDecidersBasedOnHitBubble[typeof(BirdBubble)] = PopDeciderPopSameTypeOfBubble;
            m_popDecidersBasedOnHitBubble[typeof(PrimeExplodeBubble)] = PopDeciderForPrimeExplodeBubble;
            m_popDecidersBasedOnHitBubble[typeof(MorphBubble)] = PopDeciderForColoredBubble;
            m_popDecidersBasedOnHitBubble[typeof(SmurfsIceBubble)] = PopDeciderPopSameTypeOfBubble;
            m_popDecidersBasedOnHitBubble[typeof(ThreeWayBlastBubble)] = PopDeciderActivateSameTypeOfBubble;
            m_popDecidersBasedOnHitBubble[typeof(LannodexMagicMirrorBubble)] = PopDeciderForColoredBubble;
            m_popDecidersBasedOnHitBubble[typeof(PlusBubble)] = PopDeciderActivateSameTypeOfBubble;
            m_popDecidersBasedOnHitBubble[typeof(LannodexMagicCauldronBubble)] = PopDeciderPopSameTypeOfBubble;
            m_popDecidersBasedOnHitBubble[typeof(GhostBubble)] = PopDeciderForColoredBubble;
            m_popDecidersBasedOnHitBubble[typeof(SmurfsGlassBubble)] = PopDeciderPopSameTypeOfBubble;
            m_popDecidersBasedOnHitBubble[typeof(FreeFloatingBubble)] = PopDeciderForColoredBubble;
            m_popDecidersBasedOnHitBubble[typeof(TripleDentGumBubble)] = PopDeciderPopSameTypeOfBubble;
            m_popDecidersBasedOnHitBubble[typeof(FogBubble)] = PopDeciderPopSameTypeOfBubble;
            m_popDecidersBasedOnHitBubble[typeof(BombBubble)] = PopDeciderActivateSameTypeOfBubble;
            m_popDecidersBasedOnHitBubble[typeof(SmurfsDuplicatorBubble)] = PopDeciderForColoredBubble;
            // Hitting these types clears nothing but the bucket itself.
            m_popDecidersBasedOnHitBubble[typeof(FreezeBallBubble)] = PopDeciderPaintBucketOnly;
            m_popDecidersBasedOnHitBubble[typeof(NpcBubble)] = PopDeciderPaintBucketOnly;
            m_popDecidersBasedOnHitBubble[typeof(ItemBubble)] = PopDeciderPaintBucketOnly;
            m_popDecidersBasedOnHitBubble[typeof(DoubleColorBubble)] = PopDeciderForColoredBubble;
            m_popDecidersBasedOnHitBubble[typeof(RainbowRockBubble)] = PopDeciderActivateSameTypeOfBubble;
            m_popDecidersBasedOnHitBubble[typeof(SuperFillBubble)] = PopDeciderForColoredBubble;
            m_popDecidersBasedOnHitBubble[typeof(BubbleSpawner)] = PopDeciderPopSameTypeOfBubble;
            m_coverPositions = new HashSet<VectorHex>();
        }

        public void OnBubbleLandedOnBoard(IBubble thrownBubble, IBubble hitBubble, IBoard board)
        {
            // Only the color-clear booster is handled; any other thrown bubble returns before the
            // screen shake.
            var thrownPaintBucket = thrownBubble as ColorClearBoosterBubble;
            if (thrownPaintBucket == null)
            {
                return;
            }

            ScreenShake.Screenshake(thrownPaintBucket.InitialScreenshakeIntensity, 0f);

            // Without a hit bubble there is no type or color to match, so the bucket pops alone
            // and no board scan runs.
            if (hitBubble == null)
            {
                thrownPaintBucket.Pop();
                return;
            }

            CalculateBubblesToPop(hitBubble, board);
            // Added after the scan because CalculateBubblesToPop clears the list at its start.
            bubblesToPop.Add(new BubbleWithPopDecision(thrownPaintBucket, PopDecision.PopWithoutActivate));
            // Must be assigned before StartPoppingBubbles, which reads it for every non-bucket
            // PopWithoutActivate entry.
            m_popEffectsBasedOnColor = thrownPaintBucket.PopEffectPrefabs;
            StartPoppingBubbles();
            // Runs right after scheduling, so the next landing starts from cleared fields and an
            // empty list.
            Finish(board);
        }

        public void OnUpdate(IBoard board)
        {

        }

        /// <summary>
        /// The fields set here are what ShouldPop and every decider read, so they are assigned
        /// before the loop over the cells.
        /// </summary>
        public void CalculateBubblesToPop(IBubble bubble, IBoard board)
        {
            // Runs first so that PopDeciderForColoredBubble can skip bubbles lying on cover
            // positions.
            GetWoodPositions(m_coverPositions, board);
            m_hitBubbleType = GetHitBubble(bubble, board);
            m_hitBubbleColor = GetHitBubbleColor(bubble, board);
            m_hitBubble = bubble;
            m_lastRowOnBoard = board.lastOccupiedRow;
            m_landPosition = bubble.Position;
            // With a last occupied row of 20, rows below 8 are never considered.
            m_maxDistance = 12;
            bubblesToPop.Clear();

            // The buffer may be reallocated through the ref argument, so it is checked for null
            // only after the call.
            var count = board.GetAllCellsNonAlloc(ref m_tempBubbles);
            if (m_tempBubbles == null)
            {
                LogIt.Error(this, "null m_tempBubbles");
                return;
            }

            for (var n = 0; n < count; n++)
            {
                // Indices outside the buffer are logged and skipped instead of throwing.
                if (n >= m_tempBubbles.Length)
                {
                    LogIt.Error(this, "n is greater than m_tempBubbles.Length " + m_tempBubbles.Length);
                    continue;
                }
                if (n < 0)
                {
                    LogIt.Error(this, "n is less than zero! m_tempBubbles.Length: " + m_tempBubbles.Length);
                    continue;
                }
                var bubbleOnBoard = m_tempBubbles[n];

                var popDecision = ShouldPop(bubbleOnBoard, board);
                // Only a real pop or an activation is stored; the list never holds Unknown or
                // DoNotPop from this scan.
                if (popDecision != PopDecision.DoNotPop && popDecision != PopDecision.Unknown)
                {
                    bubblesToPop.Add(new BubbleWithPopDecision(bubbleOnBoard, popDecision));
                }
            }
        }

        private void StartPoppingBubbles()
        {
            if (bubblesToPop.Count <= 0)
            {
                return;
            }

            for (var n = 0; n < bubblesToPop.Count; n++)
            {
                var bubbleToPop = bubblesToPop[n].bubble;
                var popDecision = bubblesToPop[n].popDecision;
                // Hex distance from the landing spot; it sets how long each bubble waits, giving a
                // ripple outward from the impact.
                var distance = m_landPosition.Distance(bubbleToPop.Position);
                switch (popDecision)
                {
                    case PopDecision.Unknown:
                    {
                        LogIt.Error(this, "Something was not set up properly!");
                        break;
                    }

                    case PopDecision.DoNotPop:
                    {
                        // Don't bother adding to the stack
                        break;
                    }

                    case PopDecision.PopWithoutActivate:
                    {
                        // This check below is to facilitate not overriding the paint bucket exploding
                        // animation.  Since the paint bucket is popping the other bubbles, it means that our
                        // bubblesToPop list also contains itself so that it can be popped before the rest of the
                        // bubbles.  Therefore, we don't need to set the pop effect for the paint bucket!  We are happy
                        // with how it plays out now and don't want to change it.  Setting the pop effect here was
                        // causing the black and white explode animation instead of just the simple explode animation.  
                        if(bubbleToPop is ColorClearBoosterBubble==false)
                        {
                            var color = bubbleToPop.bubbleColorMask;
                            // A bubble with several colors has no single matching effect, so it
                            // uses the colorless entry.
                            if (color.HasMultipleColors())
                            {
                                color = BubbleColorMask.colorless;
                            }
                            // Colors without a prefab keep the bubble's own pop effect.
                            if (m_popEffectsBasedOnColor.ContainsKey(color))
                            {
                                ((BaseBubble)bubbleToPop).OverridePopEffectPrefab = m_popEffectsBasedOnColor[color].gameObject;
                            }
                        }

                        // A bubble 3 cells from the landing spot is scheduled with a delay of 0.3,
                        // one 5 cells away with 0.5.
                        bubbleToPop.SchedulePop(0.1f * distance, false);
                        break;
                    }

                    case PopDecision.ActivateInsteadOfPop:
                    {
                        // Same distance-based delay, but the true flag makes the bubble activate
                        // instead of simply popping.
                        bubbleToPop.SchedulePop(0.1f * distance, true);
                        break;
                    }

                    default:
                    {
                        LogIt.Error(this, "Unknown decision " + popDecision);
                        break;
                    }
                }
            }
        }

        private BubbleColorMask GetHitBubbleColor(IBubble hitBubble, IBoard board)
        {
            if (hitBubble == null || board == null)
            {
                LogIt.Error(this, "null hitBubble or board");
                return BubbleColorMask.colorless;
            }

            VectorHex hitBubblePosition = hitBubble.Position;
            // Reads layer 1 at the hit cell, the overlay over the bubble; lily pads keep the
            // bubble's own color.
            IBubble bubble1 = board.GetCell(hitBubblePosition, 1);
            if (bubble1 != null)
            {
                if (bubble1.bubbleType == BubbleType.LillyPadBubble || bubble1.bubbleType == BubbleType.LillyPadBubbleDummy)
                {
                    return hitBubble.bubbleColorMask;
                }
            }

            IBubble bubble2 = board.GetCell(hitBubblePosition, 0);
            // A butterfly on layer 0 supplies its own color.
            if (bubble2 is ButterflyBubble)
            {
                return bubble2.bubbleColorMask;
            }

            if (bubble1 == null)
            {
                return hitBubble.bubbleColorMask;
            }

            // A magic mirror on layer 1 supplies its color; any other overlay falls through to the
            // hit bubble's color.
            if (bubble1 is LannodexMagicMirrorBubble)
            {
                return bubble1.bubbleColorMask;
            }

            return hitBubble.bubbleColorMask;
        }

        private System.Type GetHitBubble(IBubble hitBubble, IBoard board)
        {
            if (hitBubble == null || board == null)
            {
                LogIt.Error(this, "null hitBubble or board");
                return null;
            }

            VectorHex hitBubblePosition = hitBubble.Position;
            IBubble bubble1 = board.GetCell(hitBubblePosition, 1);
            if (bubble1 != null)
            {
                // Lily pad and super fill overlays do not change the type; the bubble under them
                // decides the rule.
                if (bubble1.bubbleType == BubbleType.LillyPadBubble ||
                    bubble1.bubbleType == BubbleType.LillyPadBubbleDummy ||
                    bubble1.bubbleType == BubbleType.SuperFillBubble)
                {
                    return hitBubble.GetType();
                }
            }

            // Apart from a fog overlay, any other layer-1 bubble decides the rule in place of the
            // bubble beneath it.
            var hitType = bubble1 == null || bubble1 is FogBubble ? hitBubble.GetType() : bubble1.GetType();

            // Icy smurf bubble has a hidden component... treat it as normal color bubble once revealed

            if (hitType == typeof(SmurfsIceBubble) && ((SmurfsIceBubble)hitBubble).isRevealed)
            {
                // Mapping to ColoredBubble sends a revealed ice bubble through
                // PopDeciderForColoredBubble rather than the exact-type rule.
                hitType = typeof(ColoredBubble);
            }

            return hitType;
        }

        private void GetWoodPositions(HashSet<VectorHex> woodPositions, IBoard board)
        {
            if (board == null)
            {
                LogIt.Error(this, "null board in GetWoodPositions");
                return;
            }

            if (woodPositions == null)
            {
                LogIt.Error(this, "woodPositions should've been created in the constructor");
                return;
            }

            // Cleared first, so positions from an earlier landing never linger.
            woodPositions.Clear();
            var count = board.GetAllCellsNonAlloc(ref m_tempBubbles);
            for (int n = 0; n < count; n++)
            {
                var bubble = m_tempBubbles[n];
                // Only CoverBubble cells are collected; the set name aside, no other type is
                // checked.
                if (bubble is CoverBubble)
                {
                    woodPositions.Add(bubble.Position);
                }
            }
        }

        private PopDecision ShouldPop(IBubble bubble, IBoard board)
        {
            // The bucket always pops, even with no valid hit type or a missing decider.
            if (bubble is ColorClearBoosterBubble)
            {
                return PopDecision.PopWithoutActivate;
            }

            if (m_hitBubbleType == null)
            {
                LogIt.Error(this, "null m_hitBubbleType");
                return PopDecision.DoNotPop;
            }

            // Rows more than m_maxDistance below the last occupied row are skipped without asking
            // a decider.
            if (bubble.row < m_lastRowOnBoard - m_maxDistance)
            {
                return PopDecision.DoNotPop;
            }
            PopDeciderBasedOnHitBubble poppingDecider;
            // The decider is chosen once per landing by the hit type; each board cell then goes
            // through the same delegate.
            if (m_popDecidersBasedOnHitBubble.TryGetValue(m_hitBubbleType, out poppingDecider))
            {
                return poppingDecider(bubble, board);
            }
            LogIt.Error(this, "unknown m_hitBubbleType " + m_hitBubbleType);
            return PopDecision.DoNotPop;
        }

        private void Finish(IBoard board)
        {
            // Reset for next time
            m_lastRowOnBoard = 0;
            // Zeroing m_maxDistance and nulling the hit type leaves ShouldPop logging an error if
            // it is called before the next calculation.
            m_maxDistance = 0;
            m_nextPopTime = 0;
            m_hitBubbleType = null;
            m_hitBubbleColor = BubbleColorMask.colorless;
            m_hitBubble = null;
            m_landPosition = VectorHex.Zero;
            m_activelyPopping = false;
            bubblesToPop.Clear();
        }

        /// <summary>
        /// Shared signature of all the deciders in the lookup table; they take the candidate and
        /// the board and read the hit fields.
        /// </summary>
        private delegate PopDecision PopDeciderBasedOnHitBubble(IBubble bubbleToMaybePop, IBoard board);

        private PopDecision PopDeciderForColoredBubble(IBubble bubbleToMaybePop, IBoard board)
        {
            // Covers are never cleared by a color match.
            if (bubbleToMaybePop is CoverBubble)
            {
                return PopDecision.DoNotPop;
            }

            if (bubbleToMaybePop is ColorClearBoosterBubble)
            {   
                // The bucket is expected to sit at the hit bubble's position; a mismatch is only
                // logged, and the bucket still pops.
                if (bubbleToMaybePop.Position != m_landPosition)
                {
                    LogIt.Error(this, "How did our Paint Bucket move?");
                }
                return PopDecision.PopWithoutActivate;
            }

            // Bitwise overlap test: if the hit color mask has bit A, a bubble with bits A and B
            // matches, while one with only bit B does not.
            if ((bubbleToMaybePop.bubbleColorMask & m_hitBubbleColor) == 0)
            {
                return PopDecision.DoNotPop;
            }

            var isBasicBubble = bubbleToMaybePop is ColoredBubble
                || bubbleToMaybePop is DoubleColorBubble
                || bubbleToMaybePop is LannodexMagicMirrorBubble
                || bubbleToMaybePop is MorphBubble;

            if (isBasicBubble)
            {
                if ((bubbleToMaybePop.bubbleColorMask & this.m_hitBubbleColor) == 0)
                {
                    return PopDecision.DoNotPop;
                }
                // A plain bubble at a cover position stays, even when its color matches.
                var hasCoverBackground = m_coverPositions.Contains(bubbleToMaybePop.Position);
                return hasCoverBackground ? PopDecision.DoNotPop : PopDecision.PopWithoutActivate;
            }

            var ghostBubble = bubbleToMaybePop as GhostBubble;
            if (ghostBubble != null)
            {
                // Ghost bubbles are similar to other bubbles, except they also don't count when they're not visible
                var doesGhostMatchPaintCharacteristics = ghostBubble.IsVisible && (ghostBubble.bubbleColorMask & m_hitBubbleColor) != 0;
                return doesGhostMatchPaintCharacteristics ? PopDecision.PopWithoutActivate : PopDecision.DoNotPop;
            }

            var duplicatorBubble = bubbleToMaybePop as SmurfsDuplicatorBubble;
            if (duplicatorBubble != null)
            {
                // Duplicator, ice and super fill bubbles all use the same color-overlap test as
                // plain bubbles.
                var doesBubbleMatchColor = (bubbleToMaybePop.bubbleColorMask & m_hitBubbleColor) != 0;
                return doesBubbleMatchColor ? PopDecision.PopWithoutActivate : PopDecision.DoNotPop;
            }

            var iceBubble = bubbleToMaybePop as SmurfsIceBubble;
            if (iceBubble != null)
            {                                
                var doesBubbleMatchColor = (iceBubble.bubbleColorMask & m_hitBubbleColor) != 0;
                return doesBubbleMatchColor ? PopDecision.PopWithoutActivate : PopDecision.DoNotPop;
            }

            var superFillBubble = bubbleToMaybePop as SuperFillBubble;
            if (superFillBubble != null)
            {
                var doesBubbleMatchColor = (superFillBubble.bubbleColorMask & m_hitBubbleColor) != 0;                
                return doesBubbleMatchColor ? PopDecision.PopWithoutActivate : PopDecision.DoNotPop;
            }

            // Any type not handled above is logged and kept, so adding a new bubble type needs a
            // branch here.
            LogIt.Error(this, "PopDeciderForColoredBubble does not know how to handle bubble type " + bubbleToMaybePop.GetType());
            return PopDecision.DoNotPop;

        }

        private PopDecision PopDeciderPopSameTypeOfBubble(IBubble bubbleToMaybePop, IBoard board)
        {
            if (bubbleToMaybePop is ColorClearBoosterBubble)
            {
                return PopDecision.PopWithoutActivate;
            }

            // GetType equality, so only the exact class matches; a subclass of the hit type is not
            // popped.
            bool bubbleTypesMatch = bubbleToMaybePop.GetType() == m_hitBubbleType;

            // Special case for icy smurf bubbles when the top layer has been broken off but the ice has not been melted
            // In this case, the m_hitBubbleType may be an SmurfsIceBubble but the bubbleToMaybePop is just a normal bubble
            if (m_hitBubbleType == typeof(SmurfsIceBubble) && bubbleToMaybePop is SmurfsIceBubble)
            {
                SmurfsIceBubble hitIceBubble = (SmurfsIceBubble)m_hitBubble;
                SmurfsIceBubble popIceBubble = (SmurfsIceBubble)bubbleToMaybePop;
                if (hitIceBubble.isRevealed)
                {
                    // Once the hit ice bubble is revealed, other ice bubbles match only on an
                    // identical color mask.
                    bubbleTypesMatch = hitIceBubble.bubbleColorMask == popIceBubble.bubbleColorMask;
                }
                else
                {
                    // hit bubble is not yet revealed... so return true if bubble to pop is also not yet revealed
                    bubbleTypesMatch = !popIceBubble.isRevealed;
                }
            }
            
            return bubbleTypesMatch ? PopDecision.PopWithoutActivate : PopDecision.DoNotPop;
        }

        private PopDecision PopDeciderActivateSameTypeOfBubble(IBubble bubbleToMaybePop, IBoard board)
        {
            if (bubbleToMaybePop is ColorClearBoosterBubble)
            {
                return PopDecision.PopWithoutActivate;
            }
            // Same exact-type test, but matches activate, so their own effects run.
            return bubbleToMaybePop.GetType() == m_hitBubbleType ? PopDecision.ActivateInsteadOfPop : PopDecision.DoNotPop;
        }

        private PopDecision PopDeciderForPrimeExplodeBubble(IBubble bubbleToMaybePop, IBoard board)
        {
            if (bubbleToMaybePop is ColorClearBoosterBubble)
            {
                return PopDecision.PopWithoutActivate;
            }

            var bubbleSpecifically = bubbleToMaybePop as PrimeExplodeBubble;
            if (bubbleSpecifically == null)
            {
                return PopDecision.DoNotPop;
            }
            // Primed ones activate and unprimed ones just pop; every other type is kept.
            return bubbleSpecifically.primed ? PopDecision.ActivateInsteadOfPop : PopDecision.PopWithoutActivate;
        }

        private PopDecision PopDeciderPaintBucketOnly(IBubble bubbleToMaybePop, IBoard board)
        {
            // Only the bucket itself pops; every other bubble is left.
            return bubbleToMaybePop is ColorClearBoosterBubble ? PopDecision.PopWithoutActivate : PopDecision.DoNotPop;
        }

        private PopDecision PopDeciderJustPopHit(IBubble bubbleToMaybePop, IBoard board)
        {
            if (bubbleToMaybePop is ColorClearBoosterBubble)
            {
                return PopDecision.PopWithoutActivate;
            }

            // Reference equality: only the very bubble that was hit matches, not other bubbles of
            // its type.
            var isHitBubble = bubbleToMaybePop == m_hitBubble;
            return isHitBubble ? PopDecision.PopWithoutActivate : PopDecision.DoNotPop;
        }
    }
}
