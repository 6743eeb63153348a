using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Pairs a bubble with its hop count from the bubble where a colour search began; Activate
    /// turns that count into a pop delay, so nearer bubbles pop first.
    /// </summary>
    public class BubbleDistance
    {
        public IBubble bubble;
        public int distance;

        public BubbleDistance(IBubble bubble, int distance)
        {
            this.bubble = bubble;
            this.distance = distance;
        }
    }

    /// <summary>
    /// A bubble with a colour mask that can pick a random colour through colorRandomizer and, when
    /// activated, pops its connected group of the same colour if that group covers at least three
    /// cells.
    /// </summary>
    public class ColoredBubbleBase : BaseBubble, IRandomizable
    {
        /// <summary>
        /// Gets or sets the colorRandomizer. This methods must be inititated before Randomize call.
        /// </summary>
        /// <value>The colorRandomizer.</value>
        public ColorRandomizer colorRandomizer
        {
            get;
            set;
        }

        //For spawn event
        public const int BIG_DROP_THRESHOLD = 10;
        /// <summary>
        /// Raised by Activate, before any pop is scheduled, when a match covers at least
        /// BIG_DROP_THRESHOLD distinct cells.
        /// </summary>
        public event Action<IBubble> WouldTriggerBigDropEvent;

        /// <summary>
        /// Always false here; subclasses can override it.
        /// </summary>
        public virtual bool isLayer
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets or sets the bubble color mask.
        /// The side effect is, when assigning bubble color mask, it can
        /// disable the text from view.
        /// </summary>
        /// <value>The bubble color mask.</value>
        public override BubbleColorMask bubbleColorMask
        {
            get
            {
                return base.bubbleColorMask;
            }
            set
            {
                // Assigning any mask clears the debug text, so the label that Normalize writes
                // lasts only until the next colour is set.
                base.bubbleColorMask = value;
                if (randomBubbleText)
                {
                    randomBubbleText.text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Serialized backing field for isRandomizable; it defaults to false, so Randomize and
        /// Normalize return at once unless it is enabled.
        /// </summary>
        [SerializeField]
        private bool m_isRandomizable = false;

        /// <summary>
        /// Gets or sets whether the bubble is randomizable. It will this
        /// property when calling Randomize() method.
        /// </summary>
        /// <value><c>true</c> if allow random; otherwise, <c>false</c>.</value>
        public virtual bool isRandomizable
        {
            get
            {
                return m_isRandomizable;
            }
            set
            {
                m_isRandomizable = value;
            }
        }

        /// <summary>
        /// randomType, isRandomComplement and randomComplementMethod are among the keys added in
        /// KeyAndPropertyNameMapping; Randomize reads only the last two.
        /// </summary>
        public RandomType randomType
        {
            get;
            set;
        }

        public bool isRandomComplement {
            get;
            set;
        }

        public RandomComplementMethod randomComplementMethod
        {
            get;
            set;
        }

        [SerializeField]
        TextMesh randomBubbleText;    //To display custom text on randomizable bubble for debugging purpose
        /// <summary>
        /// A forced call resets the randomizer's active random bubble and then takes a plain
        /// GetRandomColor, ignoring the complement settings; an unforced call defers to
        /// Randomize(). colorRandomizer must be assigned first, and OnSpawn sets it to null.
        /// </summary>
        [ContextMenu ("Randomize Me")]
        public virtual void Randomize(bool forced)
        {
            if (!isRandomizable) return;
            if (forced)
            {
                colorRandomizer.ResetActiveRandomBubble();
                bubbleColorMask = colorRandomizer.GetRandomColor(); ;
                HandleOnScreenEnter();
                if(randomBubbleText != null)
                {
                    randomBubbleText.text = string.Empty;
                }

            }
            else
            {
                Randomize();
            }
        }            

        [ContextMenu ("Randomize Me")]
        public virtual void Randomize()
        {
            if (!isRandomizable) return;
            // Choice of source: no complement gives GetRandomColor; complement with notOnce gives
            // GetRandomComplementOnce; complement with any other method gives
            // GetRandomComplementEach.
            if (isRandomComplement == false)
            {
                bubbleColorMask = colorRandomizer.GetRandomColor(); 
            }
            else if (randomComplementMethod == RandomComplementMethod.notOnce)
            {
                bubbleColorMask = colorRandomizer.GetRandomComplementOnce(); 
            }
            else
            {
                bubbleColorMask = colorRandomizer.GetRandomComplementEach();
            }
            // Called only after the new colour has been assigned.
            HandleOnScreenEnter();
            if(randomBubbleText != null)
            {
                randomBubbleText.text = string.Empty;
            }
        }

        /// <summary>
        /// Puts a randomizable bubble back into a colourless placeholder state and labels it with
        /// the randomizer's type name, not with this bubble's own randomType property.
        /// </summary>
        public virtual void Normalize()
        {
            if (!isRandomizable) return;
            // The colour is cleared before the label is written, because the bubbleColorMask
            // setter would otherwise wipe the label.
            bubbleColorMask = BubbleColorMask.colorless;
            string text = (colorRandomizer.randomType.ToString()).ToUpper();
            if(isRandomComplement)
            {
                // With a complement, the first letter of the upper-cased name is swapped for 'O'
                // when the method is notOnce and for 'E' otherwise, so a name that upper-cases to
                // "XYZ" becomes "OYZ" or "EYZ".
                char newChar = (randomComplementMethod == RandomComplementMethod.notOnce) ? 'O' : 'E';
                text = newChar + text.Substring(1, text.Length - 1);
            }
            if (randomBubbleText == null)
            {
                Debug.LogError("Cannot find randomBubbleText on " + text);
            }
            else
            {
                randomBubbleText.text = text;
            }

        }

        /// <summary>
        /// Protected so subclasses can raise the big-drop event from their own activation logic.
        /// </summary>
        protected void DispatchWouldTriggerBigDropEvent()
        {
            WouldTriggerBigDropEvent.Dispatch(this);
        }

        /// <summary>
        /// Collects the same-coloured group around this bubble, counts the distinct cells it
        /// covers, and at three or more cells schedules every bubble in the group to pop.
        /// base.Activate runs whether or not anything popped.
        /// </summary>
        public override void Activate()
        {
            List<BubbleDistance> bubbleDistances = GetConnectedBubblesWithSameColor(this);

            //Im just support 'match' so far.
            HashSet<VectorHex> popPositions = new HashSet<VectorHex>();
            // A cell can hold several bubbles, because GetCells returns a list, so the threshold
            // counts cells, not bubbles. For example, four bubbles in three cells give a count of
            // 3, which pops.
            foreach (BubbleDistance bubbleDistance in bubbleDistances)
            {
                if (!popPositions.Contains(bubbleDistance.bubble.Position))
                {
                    popPositions.Add(bubbleDistance.bubble.Position);
                }
            }
            if (popPositions.Count >= 3)
            {
                if (BIG_DROP_THRESHOLD <= popPositions.Count)
                {
                    DispatchWouldTriggerBigDropEvent();
                }

                // Records the match on this bubble; the loop below also sets it on each group
                // member, this bubble included at distance 0.
                m_wasPoppedBy = PopCondition.Match;

                float delay = 0.0f;
                float rate = 0.1f;
                foreach (BubbleDistance bubbleDistance in bubbleDistances)
                {
                    bubbleDistance.bubble.wasPoppedBy = PopCondition.Match;

                    // With a rate of 0.1, distance 0 pops at 0.0 s and distance 3 at 0.3 s, so the
                    // pop spreads outward from the activated bubble.
                    float pathDelay = delay + (rate * (bubbleDistance.distance));
                    bubbleDistance.bubble.SchedulePop(pathDelay, false);
                }
            }

            base.Activate();
        }

        /// <summary>
        /// Breadth-first search from firstBubble. Both "stack" lists are read from the front with
        /// RemoveAt(0), so they act as a FIFO queue and each distance is the shortest hop count.
        /// The result starts with firstBubble at distance 0, and it is empty when firstBubble has
        /// no colour or is not poppable.
        /// </summary>
        protected virtual List<BubbleDistance> GetConnectedBubblesWithSameColor(IBubble firstBubble)
        {
            List<BubbleDistance> bubbleDistances = new List<BubbleDistance>();           //Result
            HashSet<IBubble> processedBubbles = new HashSet<IBubble>();
            List<BubbleDistance> stackBubbleDistances = new List<BubbleDistance>();      //Stack
            // Mirrors the bubbles in stackBubbleDistances so the search can check whether a bubble
            // is already queued. Both lists are added to and removed from together and must stay
            // in step.
            List<IBubble> stackBubbles = new List<IBubble>();                            //Stack

            if (!firstBubble.bubbleColorMask.HasColor())
            {
                return bubbleDistances;
            }
            if (!firstBubble.isPoppable)
            {
                return bubbleDistances;
            }

            stackBubbleDistances.Add(new BubbleDistance(firstBubble, 0));
            stackBubbles.Add(firstBubble);
            // A single six-slot buffer, one slot per hex neighbour, refilled by
            // GetNeighborsNonAlloc on each pass instead of allocating a new array.
            VectorHex[] neighbors = new VectorHex[6];

            while (stackBubbleDistances.Count > 0)              //Comparing to empty(), Countis more intuitive
            {
                BubbleDistance dot = stackBubbleDistances[0];
                bubbleDistances.Add(dot);
                processedBubbles.Add(dot.bubble);
                stackBubbleDistances.RemoveAt(0);
                stackBubbles.RemoveAt(0);

                dot.bubble.Position.GetNeighborsNonAlloc(neighbors);

                foreach (VectorHex position in neighbors)
                {
                    // Neighbour positions outside the grid are skipped before GetCells is called.
                    if (!board.IsValidGridPosition(position))
                    {
                        continue;
                    }

                    List<IBubble> neighborBubbles = board.GetCells(position);
                    if (neighborBubbles != null && neighborBubbles.Count > 0)
                    {
                        for (int i = 0; i < neighborBubbles.Count; i++)
                        {
                            IBubble neighborBubble = neighborBubbles[i];
                            if (neighborBubble == null)
                            {
                                continue;
                            }
                            if (!neighborBubble.isPoppable)
                            {
                                continue;
                            }
                            // Checking both processed and queued bubbles makes each bubble enter
                            // the result at most once, at the distance where it was first reached.
                            if (processedBubbles.Contains(neighborBubble) || stackBubbles.Contains(neighborBubble))
                            {
                                continue;
                            }
                            // Bubbles already scheduled, popped or dropped are left out, so a
                            // later activation nearby does not pop them again.
                            if (neighborBubble.isScheduledToPop || neighborBubble.isPopped || neighborBubble.isDropped)
                            {
                                continue;
                            }

                            // Every candidate is compared with the starting bubble's colour, not
                            // the colour of the bubble it was reached from.
                            if (neighborBubble.bubbleColorMask.IsColor(firstBubble.bubbleColorMask))
                            {
                                stackBubbleDistances.Add(new BubbleDistance(neighborBubble, dot.distance + 1));
                                stackBubbles.Add(neighborBubble);
                            }
                        }
                    }
                }
            }

            return bubbleDistances;
        }

        /// <summary>
        /// Extends the base key map with five entries, each mapping a key to a property name that
        /// an expression tree resolves from the property's getter. Dictionary.Add throws if the
        /// base map already holds one of these keys.
        /// </summary>
        protected override Dictionary<string, string> KeyAndPropertyNameMapping()
        {
            ParameterExpression paramExp1 = Expression.Parameter(typeof(BaseBubble), "x");
            ParameterExpression paramExp2 = Expression.Parameter(typeof(ColoredBubble), "x");
            ParameterExpression paramExp3 = Expression.Parameter(typeof(ColoredBubble), "x");
            ParameterExpression paramExp4 = Expression.Parameter(typeof(ColoredBubble), "x");
            ParameterExpression paramExp5 = Expression.Parameter(typeof(ColoredBubble), "x");

            Dictionary<string, string> keyDictionary = base.KeyAndPropertyNameMapping();
            var getEndCaseParameter1 = Expression.Lambda<Func<BaseBubble, BubbleColorMask>>(
                Expression.Property(paramExp1, typeof(BaseBubble).GetMethod("get_bubbleColorMask", new Type[] {})), paramExp1);
            keyDictionary.Add("colorMask", PropertyHelper<BaseBubble>.GetProperty<BubbleColorMask>(getEndCaseParameter1).Name);

            var getEndCaseParameter2 = Expression.Lambda<Func<ColoredBubble, bool>>(
                Expression.Property(paramExp2, typeof(ColoredBubbleBase).GetMethod("get_isRandomizable", new Type[] {})), paramExp2);
            keyDictionary.Add("isRandomizable", PropertyHelper<ColoredBubble>.GetProperty<bool>(getEndCaseParameter2).Name);

            var getEndCaseParameter3 = Expression.Lambda<Func<ColoredBubble, RandomType>>(
                Expression.Property(paramExp3, typeof(ColoredBubbleBase).GetMethod("get_randomType", new Type[] {})), paramExp3);
            keyDictionary.Add("randomType", PropertyHelper<ColoredBubble>.GetProperty<RandomType>(getEndCaseParameter3).Name);

            var getEndCaseParameter4 = Expression.Lambda<Func<ColoredBubble, bool>>(
                Expression.Property(paramExp4, typeof(ColoredBubbleBase).GetMethod("get_isRandomComplement", new Type[] {})), paramExp4);
            keyDictionary.Add("isRandomComplement", PropertyHelper<ColoredBubble>.GetProperty<bool>(getEndCaseParameter4).Name);

            var getEndCaseParameter5 = Expression.Lambda<Func<ColoredBubble, RandomComplementMethod>>(
                Expression.Property(paramExp5, typeof(ColoredBubbleBase).GetMethod("get_randomComplementMethod", new Type[] {})), paramExp5);
            keyDictionary.Add("randomComplementMethod", PropertyHelper<ColoredBubble>.GetProperty<RandomComplementMethod>(getEndCaseParameter5).Name);

            return keyDictionary;
        }

        /// <summary>
        /// Drops any randomizer left from an earlier use, so a randomizer must be assigned again
        /// after spawning before Randomize is called.
        /// </summary>
        public override void OnSpawn()
        {
            colorRandomizer = null;
            base.OnSpawn();
        }
    }
}
