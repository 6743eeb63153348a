/*
 * Spawns boss counter-attack bubbles when the boss loses health. OnEnter compares the health
 * stored on the previous run with the current bossLife. GetCounterAttacksToPerform then picks the
 * configured counter attacks whose health threshold was crossed. The CastCounters coroutine waits
 * for dropping or popping bubbles to settle and places each attack's bubbles, plus optional cover
 * bubbles, into the board data at empty cells next to existing bubbles. It then tweens their art
 * in from below the screen. The action finishes when the last tween ends, or at once when nothing
 * was queued.
 */
using HutongGames.PlayMaker;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	[ActionCategory("Bubble Shooter")]
	public class BubbleShooterBossOnHealthLoss : BubbleShooter.BubbleShooterAction 
    {
        #region Private variables
        /// <summary>
        /// Created lazily and used only by CheckForNeighbors, with one entry for each of the six
        /// hex neighbors.
        /// </summary>
        private VectorHex[] m_neighborCheck;
        /// <summary>
        /// Number of bubble tweens still running. Each TweenBubble decrements it, and a tween that
        /// brings it to zero calls Finish.
        /// </summary>
        private int m_bubblesAnimating;
        /// <summary>
        /// Holds one list of bubbles per counter attack. UpdateData fills it and Animate drains it.
        /// </summary>
        private Queue<List<IBubble>> m_bubblesToAnimate;
        /// <summary>
        /// Scratch array for GetCellsNonAlloc, so the position scan allocates nothing per cell.
        /// Only the returned count is used.
        /// </summary>
        private IBubble[] m_bubbleBuffer = new IBubble[2];
        private VectorHex[] m_neighborBuffer = new VectorHex[6];
        /// <summary>
        /// Result list reused by every GetValidPositions call. Callers receive this same instance,
        /// so a later call clears the list they hold.
        /// </summary>
        private List<VectorHex> m_validPositionsBuffer = new List<VectorHex>(144);
        /// <summary>
        /// Output slot of the per-attack UpdateData coroutine, because a coroutine cannot return a
        /// value. The list version of UpdateData reads it after each inner run.
        /// </summary>
        private List<IBubble> m_singleCounterBubbles;
        /// <summary>
        /// Taken from the shooter on the first entry that finds it null, then kept across later
        /// entries.
        /// </summary>
        private BossAnimationController m_bossAnimationController;
        #endregion

        public override void OnEnter()
        {
            base.OnEnter();
            BossBubbleShooter bossShooter = bubbleShooter as BossBubbleShooter;
            if (bossShooter == null)
            {
                LogIt.Error("BubbleShooterBossOnHealthLoss", "Null bossShooter");
                Finish();
                return;
            }

            if (m_bubblesToAnimate == null)
            {
                m_bubblesToAnimate = new Queue<List<IBubble>>();
            }
            m_bubblesToAnimate.Clear();

            // Health is treated as a fraction where 1 is full. The stored value is updated at
            // once, so the next loss is measured from here and an already crossed threshold does
            // not fire again.
            float previousBossHealth = bossShooter.countersRunUpToBossHealth;
            float currentBossHealth = bossShooter.bossLife;
            bossShooter.countersRunUpToBossHealth = bossShooter.bossLife;

            if (m_bossAnimationController == null && (bubbleShooter as BossBubbleShooter) != null)
            {
                m_bossAnimationController = (bubbleShooter as BossBubbleShooter).BossAnimController;
            }

            // Compared as a fraction, so this means a quarter of full health or less. LowHealth
            // plays on every entry at or below it, not only the first.
            if (currentBossHealth <= 0.25f && m_bossAnimationController)
            {
                m_bossAnimationController.LowHealth();
            }

            // The action stays active while the coroutine runs. Finish comes later from
            // CastCounters or from the last TweenBubble.
            StartCoroutine(CastCounters(previousBossHealth, currentBossHealth));
        }

        private IEnumerator CastCounters(float previousBossHealth, float currentBossHealth)
        {
            List<CounterAttackSetting> counterAttacksToPerform = GetCounterAttacksToPerform(previousBossHealth, currentBossHealth);
            if (counterAttacksToPerform != null && counterAttacksToPerform.Count > 0)
            {
                // The wait happens only when there is something to place, so new bubbles are not
                // written into the board while others are still falling or popping.
                yield return StartCoroutine(WaitForDroppedBubblesToFinish());
            }

            // Called even with an empty list. UpdateData then just builds an empty queue and
            // repositions the board.
            yield return StartCoroutine(UpdateData(counterAttacksToPerform));

            yield return StartCoroutine(Animate(m_bubblesToAnimate));

            // Animate resets the counter and starts the tweens before this check. A value above
            // zero means tweens are pending and the last one will call Finish. Zero means nothing
            // was queued.
            if (m_bubblesAnimating <= 0)
            {
                Finish();
            }
        }

        private IEnumerator WaitForDroppedBubblesToFinish()
        {
            // Caps the wait at about 2.3 seconds, so a board that keeps reporting activity cannot
            // hold up the counter attack for longer.
            const float timeOut = 2.333f;
            float startTime = Time.time;
            while ((bubbleShooter.BubblesAreDropping || bubbleShooter.BubblesArePopping) && Time.time - startTime < timeOut)
            {
                yield return null;
            }
        }

        /// <summary>
        /// The parameter hides the field of the same name, but CastCounters passes that field, so
        /// both refer to the same queue.
        /// </summary>
        private IEnumerator Animate(Queue<List<IBubble>> m_bubblesToAnimate)
        {
            LogIt.Warn("Animate not implemented yet.");

            // The count is read before dequeuing because Dequeue shrinks the queue during the
            // loop.
            int queueCount = m_bubblesToAnimate.Count; 
            if (queueCount > 0)
            {
                BossBubbleShooter bossShooter = bubbleShooter as BossBubbleShooter;
                if (bossShooter != null)
                {
                    bossShooter.RaiseBossCounterEvent();
                }

                m_bossAnimationController.RaiseBubbles();

            }

            // Reset before adding group sizes, so the total equals the number of tweens started
            // here. For example, groups of 3 and 2 bubbles give 5, and Finish is called when the
            // fifth tween ends.
            m_bubblesAnimating = 0;

            for (int index = 0; index < queueCount; index++)
            {
                List<IBubble> counterAttackGroup = m_bubblesToAnimate.Dequeue();
                m_bubblesAnimating += counterAttackGroup.Count;
                for (int i = 0; i < counterAttackGroup.Count; i++)
                {
                    // The tweens are started but not awaited, so Animate returns after one frame
                    // while they keep running.
                    StartCoroutine(TweenBubble(counterAttackGroup[i]));
                }
            }

            yield return null;
        }

/// <summary>
/// Flies one bubble's art from a random point below the main camera's view to its board position.
/// The art grows from almost zero to full scale along an ease-out curve over about 0.67 seconds.
/// Each tween starts after a random delay of up to a third of a second.
/// </summary>
private IEnumerator TweenBubble(IBubble bubble)
{

    // The art's current local position becomes the end point of the flight.
    Vector3 targetLocalPosition = bubble.bubbleArt.transform.localPosition;
    Vector3 startLocalPosition = targetLocalPosition;
    // In viewport coordinates, x is a random spot between 0 and 1 across the screen and y = -1 is
    // one screen height below the bottom edge. z keeps the target's local z, which
    // ViewportToWorldPoint reads as distance from the camera.
    startLocalPosition.x = Random.value;
    startLocalPosition.y = -1;


    startLocalPosition = Camera.main.ViewportToWorldPoint(startLocalPosition);

    // Brings the world point back into the art's parent space before it is written as
    // localPosition.
    startLocalPosition = bubble.bubbleArt.transform.parent.InverseTransformPoint(startLocalPosition);

    float elapsedTweenTime = 0;
    bubble.bubbleArt.transform.localPosition = startLocalPosition;
    // The scale is tiny rather than zero, which keeps the bubble invisible during the start delay.
    bubble.bubbleArt.transform.localScale = 0.00001f * Vector3.one;

    yield return new WaitForSeconds(0.33333f * Random.value);

    // The loop also ends if the bubble or its art is gone mid-tween. The counter below is still
    // decremented in that case.
    while (elapsedTweenTime < 0.6666f && bubble != null && bubble.bubbleArt != null)
    {
        // t comes from Interpolate.EaseOutExpo over the 0.6666 second span and drives both the
        // position and the scale.
        float t = Interpolate.EaseOutExpo(0f, 1f, elapsedTweenTime, 0.6666f);
        bubble.bubbleArt.transform.localPosition = Vector3.Lerp(startLocalPosition, targetLocalPosition, t);
        bubble.bubbleArt.transform.localScale = t * Vector3.one;

        elapsedTweenTime += Time.deltaTime;
        yield return null;
    }

    // Final touchup
    if (bubble != null && bubble.bubbleArt != null)
    {

        // The loop exits before t is exactly 1, so the end position and scale are written here.
        bubble.bubbleArt.transform.localPosition = targetLocalPosition;
        bubble.bubbleArt.transform.localScale = Vector3.one;
    }

    m_bubblesAnimating--;
    if (m_bubblesAnimating <= 0)
    {
        Finish();
    }
}

        private IEnumerator UpdateData(List<CounterAttackSetting> counterAttacksToPerform)
        {
            yield return new WaitForFixedUpdate();

            // Replaces the queue that OnEnter cleared with a fresh one.
            m_bubblesToAnimate = new Queue<List<IBubble>>();

            // update data for each counter attack
            for (int i = 0; i < counterAttacksToPerform.Count; i++)
            {
                // Cleared before each inner run, so a group from the previous attack is never
                // queued twice. A canceled attack leaves an empty list, and empty lists are
                // skipped.
                m_singleCounterBubbles = null;
                yield return StartCoroutine(UpdateData(counterAttacksToPerform[i]));
                if (m_singleCounterBubbles != null && m_singleCounterBubbles.Count > 0)
                {
                    m_bubblesToAnimate.Enqueue(m_singleCounterBubbles);
                }
            }

            // Runs once for all attacks, after every bubble has been placed in the board data.
            bubbleShooter.Board.RepositionBubbles();
        }

        private IEnumerator UpdateData(CounterAttackSetting counterAttack)
        {
            // Set first, so that when a check below cancels the attack, the caller reads an empty
            // list instead of null or the previous attack's list.
            m_singleCounterBubbles = new List<IBubble>();
            if (counterAttack.enabled == false)
            {
                LogIt.Warn("Cancelling counter attack because it is not enabled.");
                yield break;
            }
            // healthPercent must lie strictly between 0 and 100, so 0 and 100 are both rejected.
            if (counterAttack.healthPercent <= 0 || counterAttack.healthPercent >= 100)
            {
                LogIt.Warn("Cancelling counter attack because healthPercent is not a valid value. " + counterAttack.healthPercent);
                yield break;
            }
            if (counterAttack.numberOfAttacks <= 0)
            {
                LogIt.Warn("Canceling counter attack because numberOfAttacks is " + counterAttack.numberOfAttacks);
                yield break;
            }

            // Computed once per attack, so bubbles placed in this loop do not add new candidate
            // cells next to themselves.
            List<VectorHex> validPositions = GetValidPositions();
            var validPositionsCount = validPositions.Count;

            // Places at most numberOfAttacks bubbles, further capped by the free positions found.
            // For example, 5 attacks with 3 positions place 3 bubbles.
            for (int n = 0; n < counterAttack.numberOfAttacks && n < validPositionsCount; n++)
            {
                IBubble newCounterBubble = GetCounterAttackBubble(counterAttack);
                if (newCounterBubble == null)
                {
                    LogIt.Error("BubbleShooterBossOnHealthLoss", "Null counterBubbles[n]");
                }
                else
                {
                    m_singleCounterBubbles.Add(newCounterBubble);
                    newCounterBubble.bubbleArt.transform.localScale = 0.00001f * Vector3.one;

                    int randomIndex = Random.Range(0, validPositions.Count);
                    VectorHex attackPosition = validPositions[randomIndex];
                    // Removing the used entry stops two bubbles of the same attack from landing on
                    // one cell.
                    validPositions.RemoveAt(randomIndex);

                    PlaceBubbleInData(newCounterBubble, attackPosition);
                    
                    // One fixed step passes after each placement, so an attack of n bubbles spans
                    // at least n fixed steps.
                    yield return new WaitForFixedUpdate();

                    // Create covers for counter attacks:
                    IBubble coverBubble = CreateAndPlaceCoverIfNeeded(newCounterBubble, counterAttack);
                    if (coverBubble != null)
                    {
                        m_singleCounterBubbles.Add(coverBubble);
                    }
                }
            }


            if (m_singleCounterBubbles.Count <= 0)
            {
                LogIt.Error("BubbleShooterBossOnHealthLoss", "Counter ended up with zero counter bubbles.");
            }
        }

        /// <summary>
        /// Scans the top 12 rows, column by column. It returns empty, valid cells that have at
        /// least one occupied, valid neighbor within those rows, in column-then-row order.
        /// </summary>
        private List<VectorHex> GetValidPositions()
        {
            m_validPositionsBuffer.Clear();

            var colCount = bubbleShooter.Board.colCount;
            var rowCount = 12; // checking all the way to the bottom is whack.
            IBoard board = bubbleShooter.Board;
            for (int col = 0; col <  colCount; col++)
            {
                for (int row = 0; row <  rowCount; row++)
                {
                    VectorHex testPosition = new VectorHex(col, row, VectorHex.CoordinateSystem.ColumnRow);
                    if (board.IsValidGridPosition(testPosition) == false)
                    {
                        continue;
                    }
                    
                    // Only the returned count matters here. Any occupied cell is skipped.
                    int nCells = board.GetCellsNonAlloc(ref m_bubbleBuffer, col, row);
                    // cell already occupied
                    if (nCells > 0)
                    {
                        continue;
                    }

                    // check for neighbors
                    testPosition.GetNeighborsNonAlloc(m_neighborBuffer);
                    // One occupied neighbor is enough. The break also keeps a cell from being
                    // added more than once.
                    foreach (VectorHex neighbor in m_neighborBuffer)
                    {
                        if (board.IsValidGridPosition(neighbor) == false)
                        {
                            continue;
                        }

                        // Neighbors below the scanned rows are ignored, so a cell whose only
                        // occupied neighbor lies below them is not a candidate.
                        if (neighbor.row >= rowCount)
                        {
                            continue;
                        }

                        nCells = board.GetCellsNonAlloc(ref m_bubbleBuffer, neighbor);
                        
                        // found a bubble
                        if (nCells > 0)
                        {
                            m_validPositionsBuffer.Add(testPosition);
                            break;
                        }
                    }
                }
            }
            return m_validPositionsBuffer;
        }

        /// <summary>
        /// May add a cover bubble on the same cell as a newly placed counter bubble, on the cover's
        /// own layer. Returns the cover, or null when none is placed.
        /// </summary>
        private IBubble CreateAndPlaceCoverIfNeeded(
            IBubble         newCounterBubble, 
            CounterAttackSetting counterAttack)
        {

            // Create covers for counter attacks:
            if (newCounterBubble.col < 0 || newCounterBubble.row < 0)
            {
                LogIt.Error("BubbleShooterBossOnHealthLoss", "Attempting to place cover over newCounterBubble which has col " + newCounterBubble.col + " and row " + newCounterBubble.row);
                return null;
            }

            // Bubbles that are not ColoredBubble never get a cover.
            ColoredBubble colored = newCounterBubble as ColoredBubble;
            if (colored == null)
            {
                return null;
            }
            // A bubble in row 0 always passes this check (see CheckForNeighbors).
            bool isValid = CheckForNeighbors(VectorHex.FromColumnRowCoordinates(colored.col, colored.row));
            if (isValid == false)
            {
                LogIt.Error("BubbleShooterBossOnHealthLoss", "CoverBubble is attempting to go where there are no neighbors.");
                return null;
            }

            // The roll is 0 to 99. With coverPercent 30, rolls 0 to 29 place a cover, which is 30
            // out of 100. A coverPercent of 0 never places one, and 100 or more always does.
            int coverRandom = Random.Range(0, 100);
            if (coverRandom < counterAttack.coverPercent)
            {
                CoverBubble coverBubble = GetBubbleInstance((int)QuameVio.BubbleShooter.Bubble.Type.Cover) as CoverBubble;
                if (coverBubble != null)
                {
                    coverBubble.col = newCounterBubble.col;
                    coverBubble.row = newCounterBubble.row;

                    // If the cell on the cover's layer already holds something, that occupant
                    // stays and no cover is placed.
                    if (bubbleShooter.Board.GetCell(coverBubble.col, coverBubble.row, coverBubble.layer) != null)
                    {
                        return null;
                    }
                    bubbleShooter.Board.SetCell(coverBubble.col, coverBubble.row, coverBubble, coverBubble.layer);
                    coverBubble.bubbleArt.transform.localScale = 0.00001f * Vector3.one;
                    bubbleShooter.Board.RepositionBubbles();
                    return coverBubble;
                }
            }
            else
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// Writes the bubble's column and row and registers it in the board on its own layer. It
        /// then moves the GameObject to the cell's world position by passing the board-local
        /// position through bubbleContainer.
        /// </summary>
        private void PlaceBubbleInData(IBubble bubble, VectorHex attackPosition)
        {
            if (bubble == null)
            {
                LogIt.Error("BubbleShooterBossOnHealthLoss", "PlaceBubbleInData received a null bubble.");
                return;
            }
            
            bubble.col = attackPosition.col;
            bubble.row = attackPosition.row;
            bubbleShooter.Board.SetCell(attackPosition, bubble, bubble.layer);
            Vector2 position = bubbleShooter.Board.GetLocalPosition(attackPosition);
            Vector3 pos = bubbleShooter.Board.bubbleContainer.TransformPoint(position);
            bubble.gameObject.transform.position = pos;
        }

        /// <summary>
        /// Returns true when the position is in row 0 or any of its six neighbors holds a bubble on
        /// layer 0.
        /// </summary>
        private bool CheckForNeighbors(VectorHex foundPosition)
        {
            // Row 0 passes without any neighbor check.
            if (foundPosition.row == 0)
            {
                return true;
            }

            if (m_neighborCheck == null)
            {
                m_neighborCheck = new VectorHex[6];
                for (int i = 0; i < m_neighborCheck.Length; i++)
                {
                    m_neighborCheck[i] = new VectorHex();
                }
            }

            foundPosition.GetNeighborsNonAlloc(m_neighborCheck);
            for (int i = 0; i < m_neighborCheck.Length; i++)
            {
                if (bubbleShooter.Board.GetCell(m_neighborCheck[i], 0) != null)
                {
                    return true;
                }
            }
            return false;
        }

        #region Getting a counter attack
        /// <summary>
        /// Weighted random pick across the nine weights in the order below. For example, with blue
        /// 2, chompy 1 and all others 0, the total is 3 and the roll is 1 to 3. Rolls 1 and 2 reach
        /// zero or less after subtracting blue's 2 and give blue. A roll of 3 leaves 1, then
        /// reaches 0 after chompy and gives chompy.
        /// </summary>
        private IBubble GetCounterAttackBubble(CounterAttackSetting counterAttack)
        {
            int randomLength = counterAttack.blueWeight + counterAttack.chompyWeight + counterAttack.dragonFlyWeight + counterAttack.greenWeight
                + counterAttack.purpleWeight + counterAttack.redWeight + counterAttack.stoneWeight + counterAttack.tealWeight + counterAttack.yellowWeight;
            // The integer Random.Range excludes its upper bound, so the roll is 1 to randomLength.
            // With every weight zero the roll is 1, no branch matches and null is returned.
            int randomValue = Random.Range(1, randomLength + 1);

            randomValue -= counterAttack.blueWeight;
            if (randomValue <= 0)
            {
                IBubble bubble = GetBubbleInstance((int)QuameVio.BubbleShooter.Bubble.Type.Colored);
                bubble.bubbleColorMask = BubbleColorMask.blue;
                return bubble;
            }
            randomValue -= counterAttack.chompyWeight;
            if (randomValue <= 0)
            {
                IBubble bubble = GetBubbleInstance((int)QuameVio.BubbleShooter.Bubble.Type.Chompy);
                return bubble;
            }
            randomValue -= counterAttack.dragonFlyWeight;
            if (randomValue <= 0)
            {
                IBubble bubble = GetBubbleInstance((int)QuameVio.BubbleShooter.Bubble.Type.Dragonfly);
                return bubble;
            }
            randomValue -= counterAttack.greenWeight;
            if (randomValue <= 0)
            {
                IBubble bubble = GetBubbleInstance((int)QuameVio.BubbleShooter.Bubble.Type.Colored);
                bubble.bubbleColorMask = BubbleColorMask.green;
                return bubble;
            }
            randomValue -= counterAttack.purpleWeight;
            if (randomValue <= 0)
            {
                IBubble bubble = GetBubbleInstance((int)QuameVio.BubbleShooter.Bubble.Type.Colored);
                bubble.bubbleColorMask = BubbleColorMask.purple;
                return bubble;
            }
            randomValue -= counterAttack.redWeight;
            if (randomValue <= 0)
            {
                IBubble bubble = GetBubbleInstance((int)QuameVio.BubbleShooter.Bubble.Type.Colored);
                bubble.bubbleColorMask = BubbleColorMask.red;
                return bubble;
            }
            randomValue -= counterAttack.stoneWeight;
            if (randomValue <= 0)
            {
                IBubble bubble = GetBubbleInstance((int)QuameVio.BubbleShooter.Bubble.Type.Stone);
                return bubble;
            }
            randomValue -= counterAttack.tealWeight;
            if (randomValue <= 0)
            {
                IBubble bubble = GetBubbleInstance((int)QuameVio.BubbleShooter.Bubble.Type.Colored);
                bubble.bubbleColorMask = BubbleColorMask.teal;
                return bubble;
            }
            randomValue -= counterAttack.yellowWeight;
            if (randomValue <= 0)
            {
                IBubble bubble = GetBubbleInstance((int)QuameVio.BubbleShooter.Bubble.Type.Colored);
                bubble.bubbleColorMask = BubbleColorMask.yellow;
                return bubble;
            }
            LogIt.Error("BubbleShooterBossOnHealthLoss", "Failed to GetCounterAttackBubble");
            return null;
        }

        /// <summary>
        /// Takes a pooled instance of the type's prefab from the shooter's bubbles database and
        /// ties it to this board. Returns null if the shooter is not a BossBubbleShooter.
        /// </summary>
        private IBubble GetBubbleInstance(int bubbleType)
        {
            BossBubbleShooter bossShooter = bubbleShooter as BossBubbleShooter;
            if (bossShooter != null)
            {
                GameObject counterInstance = PoolManager.GetInstance(bossShooter.bubblesDatabase.GetBubblePrefab(bubbleType));
                IBubble returnBubb = counterInstance.GetComponent<IBubble>();
                returnBubb.board = bubbleShooter.Board;
                returnBubb.bubbleType = bubbleType;
                returnBubb.gameObject.layer = 9;
                return returnBubb;
            }
            return null;
        }

        /// <summary>
        /// Collects the enabled counter attacks whose threshold this health loss crossed, then
        /// sorts them with the default comparer for CounterAttackSetting.
        /// </summary>
        private List<CounterAttackSetting> GetCounterAttacksToPerform(float previousBossHealth, float currentBossHealth)
        {
            List<CounterAttackSetting> returnList = new List<CounterAttackSetting>();

            BossBubbleShooter bossShooter = bubbleShooter as BossBubbleShooter;
            if (bossShooter == null)
            {
                return returnList;
            }

            ILevelData levelData = bossShooter.levelData;
            if (levelData.SmurfsData.BossCounterAttacks == null || levelData.SmurfsData.BossCounterAttacks.Length <= 0)
            {
                return returnList;
            }

            for (int i = 0; i < levelData.SmurfsData.BossCounterAttacks.Length; i++)
            {
                if (levelData.SmurfsData.BossCounterAttacks[i].enabled == false)
                {
                    continue;
                }

                float percentAsHealth = (float)levelData.SmurfsData.BossCounterAttacks[i].healthPercent / 100f;
                // Fires when previous health is above the threshold and current health is at or
                // below it. For example, healthPercent 50 gives 0.5. A fall from 0.6 to 0.45 fires
                // it, but a later fall from 0.45 to 0.3 does not, because 0.5 is not below 0.45.
                bool shouldPerformAttack = currentBossHealth <= percentAsHealth && percentAsHealth < previousBossHealth;

                if (shouldPerformAttack) 
                {
                    returnList.Add(levelData.SmurfsData.BossCounterAttacks[i]);
                }
            }
            returnList.Sort();
            return returnList;
        }
        #endregion

    }
}
