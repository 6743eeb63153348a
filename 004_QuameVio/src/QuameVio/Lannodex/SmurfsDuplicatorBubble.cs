/*
 * Duplicator bubble that mirrors the color of a normal colored bubble shot into its cell and keeps
 * its board entry in step with its layer. When a shot lands on its position,
 * OnInterruptBubbleLanding records the shot's color in a static field shared by every duplicator
 * and recolors this one, and OnBubbleLanded pops the landed bubble. OnTurnEnd keeps the recorded
 * color or falls back to colorless. OnTurnStart moves the bubble to layer 1 and
 * OnBubbleActionAfterPoppingAll moves it back to layer 0, and the layer setter re-registers it on
 * the board each time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class SmurfsDuplicatorBubble : BaseBubble, IHandleTurnStart, IHandleBubbleLanded, IHandleTurnEnd, IHandleBubbleActionAfterPoppingAll, IHandleInterruptBubbleLanding
    {
        [SerializeField]
        private GameObject m_artPrefab;
        /// <summary>
        /// Static, so one recorded hit color applies to all duplicators; it is cleared whenever any
        /// duplicator spawns or OnSegmentCleared runs.
        /// </summary>
        private static BubbleColorMask? mirrorHitColor = null;
        
        public override BubbleColorMask bubbleColorMask 
        { 
            get 
            {
                return base.bubbleColorMask;
            }
            set
            {
                base.bubbleColorMask = value;
                if (bubbleArt)
                {
                    Animator animator = bubbleArt.GetComponent<Animator>();
                    // Maps the color to the Animator's integer Color parameter: everything is 7,
                    // red through purple are 1 to 6 in the order below, and any other mask, such
                    // as colorless or a mix, stays 0.
                    int mask = 0;
                    if (bubbleColorMask.IsEverything())
                    {
                        mask = 7;
                    }
                    else if (bubbleColorMask == BubbleColorMask.red)
                    {
                        mask = 1;
                    }
                    else if (bubbleColorMask == BubbleColorMask.yellow)
                    {
                        mask = 2;
                    }
                    else if (bubbleColorMask == BubbleColorMask.green)
                    {
                        mask = 3;
                    }
                    else if (bubbleColorMask == BubbleColorMask.teal)
                    {
                        mask = 4;
                    }
                    else if (bubbleColorMask == BubbleColorMask.blue)
                    {
                        mask = 5;
                    }
                    else if (bubbleColorMask == BubbleColorMask.purple)
                    {
                        mask = 6;
                    }

                    animator.SetInteger("Color", mask);
                    animator.SetTrigger("Reset");
                }

            }
        }

        public override int layer
        {
            get
            {
                return base.layer;
            }
            protected set
            {
                int prevLayer = base.layer;
                base.layer = value;
                // Moves the board entry only when the value really changes and the bubble is on a
                // board. The entry is moved from the old layer to the new one only if the
                // old-layer cell holds this bubble, so another bubble there is left alone.
                if(prevLayer != base.layer && board != null)
                {
                    SmurfsDuplicatorBubble cell = board.GetCell(col,row, prevLayer) as SmurfsDuplicatorBubble;
                    if( cell == this)
                    {
                        board.RemoveCell(col, row, prevLayer);
                        board.SetCell(col, row, this, base.layer);
                        gameObject.layer = 0;
                    }
                }
            }
        }
        public override void Pop()
        {
            gameObject.layer = 8;
            base.Pop();
        }
        override protected IEnumerator PopSequenceRoutine()
        {
            Animator animator = bubbleArt.GetComponent<Animator>();
            animator.SetBool("Popping", true);

            //wait for the correct animation to play
            yield return new WaitForEndOfFrame();
            // Polls each frame until the Animator is out of any transition and either has left
            // Duplicator_Pop or has played it to the end (normalized time 1 or more); only then
            // does the base pop sequence run.
            while (true)
            {
                if (!animator.IsInTransition(0))
                {
                    AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
                    if (!stateInfo.IsName("Duplicator_Pop") || animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
                    {
                        break;
                    }
                }
                yield return new WaitForEndOfFrame();
            }
            yield return StartCoroutine( base.PopSequenceRoutine());
        }

        public override void Load(Dictionary<string, object> saveData)
        {
            base.Load(saveData);
            layer = Convert.ToInt32(saveData["layer"]);
            
        }
        public override Dictionary<string, object> GetSaveData()
        {
            Dictionary<string, object> dict = base.GetSaveData();
            // The saved layer is always 0, so Load puts every duplicator on layer 0 whatever layer
            // it had when saved.
            dict.Add("layer", 0);
            return dict;
        }
        
        public override void OnSpawn()
        {
            SetArt(m_artPrefab, artPlacement);
            mirrorHitColor = null;
            base.OnSpawn();

        }
        #region Handlers
        public void OnBubbleLanded(IBubble bubble)
        {
            // Pops a bubble that came to rest on this bubble's own position, unless it is already
            // popped, scheduled to pop or dropped.
            if (bubble.Position == Position && !bubble.isPopped && !bubble.isScheduledToPop && !bubble.isDropped)
            {
                bubble.Pop();
            }
        }

        public void OnSegmentCleared()
        {
            mirrorHitColor = null;
        }

        public void OnTurnStart()
        {
            gameObject.layer = 0;
            layer = 1;
        }
        public virtual void OnTurnEnd()
        {
            if (isDropped || isScheduledToPop || isPopped || !isPoppable)
            {
                return;
            }
            // Only a bubble still in play is recolored: with a recorded hit it keeps or returns to
            // that color, otherwise it resets to colorless.
            if (mirrorHitColor.HasValue)
            {
                if (bubbleColorMask != mirrorHitColor.Value)
                {
                    bubbleColorMask = mirrorHitColor.Value;
                }
            }
            else
            {
                bubbleColorMask = BubbleColorMask.colorless;
            }
            
        }
        #endregion

        public void OnBubbleActionAfterPoppingAll()
        {
            layer = 0;
        }

        public bool OnInterruptBubbleLanding(IBubble landingBubble, VectorHex position)
        {
            // Only normal colored bubbles at this exact position are mirrored; the method returns
            // true whatever bubble lands.
            if (position == Position && landingBubble.bubbleType == BubbleType.NormalColored)
            {
                ColoredBubble coloredBubble = landingBubble as ColoredBubble;
                mirrorHitColor = coloredBubble.bubbleColorMask;
                bubbleColorMask = mirrorHitColor.Value;

            }
            return true;
        }
    }
}
