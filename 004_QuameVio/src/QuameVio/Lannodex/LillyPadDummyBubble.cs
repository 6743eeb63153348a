/*
 * Implements the second half of a lily pad: a layer-1 bubble on the pad's neighbor cell, whose
 * orientation points back at the LillyPadBubble. It ignores normal pops and is removed only
 * through ForcePop, which the pad calls when it pops itself at turn end. GetConnectedBubbles finds
 * the pad by looking one cell in this bubble's orientation.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class LillyPadDummyBubble : BaseBubble, IHandleTurnStart, IConnectedBubble
    {
        public const string lillyPadOrientationKey = "LillyPadOrientation";
        
        /// <summary>
        /// The editor paintable sets this to the reverse of the pad's orientation, so it names the
        /// direction toward the pad.
        /// </summary>
        public LillyPadOrientation orientation { get; set; }

        /// <summary>
        /// Same layer 1 as the pad.
        /// </summary>
        public override int layer
        {
            get { return 1; }
            protected set { base.layer = value; }
        }

        /// <summary>
        /// Uses the pad's shared helper, giving this cell and the pad's cell.
        /// </summary>
        public VectorHex[] GetOccupiedPositions()
        {
            return LillyPadBubble.GetOccupiedPositions(Position, orientation);
        }

        public override void SchedulePop(float delay, bool activateUponPop)
        {
            // this bubble cannot be popped normally, we pop this under lilly pad bubble
        }

        public override void Pop()
        {
            // this bubble cannot be popped normally, we pop this under lilly pad bubble
        }
        
        /// <summary>
        /// The way past the no-op Pop above; LillyPadBubble.OnTurnEnd calls it on each dummy it
        /// finds.
        /// </summary>
        public void ForcePop()
        {
            base.Pop();
        }

        public void OnTurnStart()
        {
            collider2d.enabled = false;
        }

        public IEnumerable<IBubble> GetConnectedBubbles()
        {
            VectorHex connection;
            // Same direction table as LillyPadBubble.GetConnectedPosition; for example, a dummy
            // facing left at p looks at p + Left, where the pad sits.
            if (orientation == LillyPadOrientation.right)
            {
                connection = Position + VectorHex.Right;
            }
            else if (orientation == LillyPadOrientation.downRight)
            {
                connection = Position + VectorHex.DownRight;
            }
            else if (orientation == LillyPadOrientation.downLeft)
            {
                connection = Position + VectorHex.DownLeft;
            }
            else if (orientation == LillyPadOrientation.left)
            {
                connection = Position + VectorHex.Left;
            }
            else if (orientation == LillyPadOrientation.upLeft)
            {
                connection = Position + VectorHex.UpLeft;
            }
            else
            {
                connection = Position + VectorHex.UpRight;
            }
            
            List<IBubble> bubbles = board.GetCells(connection);
            // Yields only LillyPadBubble instances from any layer of that cell; the iterator is
            // lazy, so the search runs only when enumerated.
            foreach (IBubble bubble in bubbles)
            {
                if (bubble is LillyPadBubble)
                {
                    yield return bubble;
                }
            }
        }
        
        protected override Dictionary<string, string> KeyAndPropertyNameMapping()
        {
            // Registers lillyPadOrientationKey with the name read from an expression over
            // LillyPadBubble's orientation getter.
            var parameter = Expression.Parameter(typeof(LillyPadBubble), "x");
            Dictionary<string, string> mapping = base.KeyAndPropertyNameMapping();
            mapping.Add(lillyPadOrientationKey,
                PropertyHelper<LillyPadBubble>
                    .GetProperty(Expression.Lambda<System.Func<LillyPadBubble, LillyPadOrientation>>(
                        Expression.Property(parameter, typeof(LillyPadBubble).GetMethod("get_orientation")), parameter))
                    .Name);
            return mapping;
        }
    }
}
