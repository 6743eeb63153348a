/*
 * Defines a bubble that can't be popped directly and works as part of a group gathered around one
 * center bubble. For a center bubble, Init (or Load in the level editor) picks the art from the
 * database id, and non-center bubbles get no art. OnTurnStart caches the six hex cells around the
 * bubble. Pop uses that cache to find the center, then pops every occupant of the ring around the
 * center. When the center drops, it flies to a HUD objective slot, shrinks, plays its pop
 * animation and raises reached-target and drop-end events, while the other members end their drop
 * at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;
using Spine.Unity;
using QuameVio.BubbleShooter;

using QuameVio.BubbleShooter.LevelEditor;

namespace QuameVio.Lannodex
{
    public class NpcBubble : MovingSmurfsBubble, IHandleTurnStart
    {
        string m_npcId;
        SmurfDatabase m_npcDatabase;

        /// <summary>
        /// Save-data key for the center flag. It is public, so other code can read the flag from
        /// saved level data.
        /// </summary>
        public const string centerKey = "npcCenter";
        const string npcKey = "npcId";

        /// <summary>
        /// Cached ring of six cells around this bubble, filled by OnTurnStart.
        /// FindCenterAndPopNpcBubble reads it when this bubble is not the center.
        /// </summary>
        private VectorHex[] neighbors;
        /// <summary>
        /// Reusable buffer for the ring around the center bubble, allocated on the first pop so
        /// later pops need no new array.
        /// </summary>
        private VectorHex[] centerNeighbors;

        public bool isCenter { get; set; }

        /// <summary>
        /// True when the active scene's name, lowercased, contains "leveleditor". That switches art
        /// setup to a single placeholder resource and makes Load build the art.
        /// </summary>
        static bool isInLevelEditor
        {
            get
            {
                return SceneManager.GetActiveScene().name.ToLower().Contains("leveleditor");
            }
        }

        /// <summary>
        /// Non-center bubbles store the id and database but load no art, so only the center shows a
        /// visual for the group.
        /// </summary>
        public void Init(string npcId)
        {
            m_npcDatabase = SmurfDatabase.Instance;
            m_npcId = npcId;
            if (isCenter == true)
            {
                SetupArt();
            }
        }

        /// <summary>
        /// Chooses a Resources prefab name and hands the loaded prefab to SetArt at artPlacement.
        /// The level editor always uses the chest art. In play, a RAINBOW type also gets the chest
        /// art, and every other type is picked by the gender in its model data, then by specific
        /// ids, with the trapped-character art as the fallback.
        /// </summary>
        void SetupArt()
        {
            if (isInLevelEditor)
            {
                GameObject levelEditorArt = Resources.Load<GameObject>("RainbowChestBubbleArt");
                SetArt(levelEditorArt, artPlacement);
            }
            else
            {
                string bubbleResource = null;
                // The npc type is checked first, so a RAINBOW id gets the chest art without any
                // character data being read.
                NpcType npcType = m_npcDatabase.GetNpcType(m_npcId);
                if (npcType == NpcType.RAINBOW)
                {
                    bubbleResource = "RainbowChestBubbleArt";
                }
                else
                {
                    SmurfData smurfData;
                    m_npcDatabase.TryGetSmurfData(m_npcId, out smurfData);
                    // Gender decides first. The id checks below run only for data that is neither
                    // male nor female.
                    if (smurfData.modelData.gender == NpcGender.MALE)
                    {
                        bubbleResource = "TrappedSmurfBubbleArt";
                    }
                    else if (smurfData.modelData.gender == NpcGender.FEMALE)
                    {
                        // Among female ids, one exact id gets its own art and every other female
                        // id shares a second one.
                        if (m_npcId == "Smurfette")
                        {
                            bubbleResource = "TrappedSmurfetteBubbleArt";
                        }
                        else
                        {
                            bubbleResource = "TrappedLilySmurfBubbleArt";
                        }
                    }
                    else if (m_npcId == "DragonflySmurf" ||
                        m_npcId == "BabyDragonfly")
                    {
                        bubbleResource = "RainbowChestBubbleArt";
                    }
                    else if (m_npcId == "GlowBunnyNpc")
                    {
                        bubbleResource = "RainbowChestBubbleArt";
                    }
                    else if (m_npcId == "ShutterBug")
                    {
                        bubbleResource = "RainbowChestBubbleArt";
                    }
                    else
                    {
                        // Any id not matched above gets the same art as male characters.
                        bubbleResource = "TrappedSmurfBubbleArt";
                    }
                }

                GameObject gameModeArt = Resources.Load<GameObject>(bubbleResource);
                SetArt(gameModeArt, artPlacement);
            }
        }


        /// <summary>
        /// Returns false always, so normal pop logic treats this bubble as unpoppable. Popping
        /// happens through the ring logic in FindCenterAndPopNpcBubble.
        /// </summary>
        public override bool isPoppable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Adds a fixed chest value under the npc key and the center flag under centerKey on top of
        /// the base bubble's save data.
        /// </summary>
        public override Dictionary<string, object> GetSaveData()
        {
            Dictionary<string, object> dictionary = base.GetSaveData();
            dictionary[npcKey] = "RainbowChest";
            dictionary[centerKey] = isCenter;

            return dictionary;
        }

        /// <summary>
        /// Restores the center flag after base.Load. In the level editor, a center bubble also
        /// builds its art here.
        /// </summary>
        public override void Load(Dictionary<string, object> saveData)
        {
            base.Load(saveData);
            object obj = null;
            // If the key is missing, the code only logs a warning and isCenter keeps its current
            // value.
            if (saveData.TryGetValue(centerKey, out obj) == false)
            {
                Debug.LogWarning("NpcBubble is saving wierd to level data.");
            }
            else
            {
                isCenter = (bool)obj;
            }
            if (isInLevelEditor && isCenter == true)
            {
                SetupArt();
            }
        }

        /// <summary>
        /// Finds the center bubble of this group and pops every bubble in the six cells around the
        /// center. Nothing happens if the center is already popped or scheduled to pop.
        /// </summary>
        void FindCenterAndPopNpcBubble()
        {
            NpcBubble centerBubble = null;
            // A center bubble starts from its own position. Any other bubble searches its cached
            // neighbor ring, which OnTurnStart fills.
            if (isCenter)
            {
                centerBubble = this;
            }
            else
            {
                // If no neighbor is a center, the loop ends holding the last neighbor's cast
                // result, which may be a non-center NpcBubble. That is why the check below tests
                // isCenter again as well as null.
                for (int i = 0; i < neighbors.Length; i++)
                {
                    centerBubble = board.GetCell(neighbors[i]) as NpcBubble;
                    if (centerBubble != null && centerBubble.isCenter)
                    {
                        break;
                    }
                }
            }

            // Covers both an empty result and a neighbor NpcBubble that is not the center. Either
            // case logs an error and stops.
            if (centerBubble == null || centerBubble.isCenter == false)
            {
                LogIt.Error("NpcBubble", "Can't find the center!");
                return;
            }
            // Stops the ring from being popped again once the center has started popping.
            if (centerBubble.isPopped || centerBubble.isScheduledToPop)
            {
                return;
            }

            if (centerNeighbors == null)
            {
                centerNeighbors = new VectorHex[6];
                for (int i = 0; i < centerNeighbors.Length; i++)
                {
                    centerNeighbors[i] = new VectorHex();
                }
            }
            // Fills the ring around the center's Position.
            centerBubble.Position.GetNeighborsNonAlloc(centerNeighbors);
            // Empty cells are skipped. Each occupied cell in the ring, including other members of
            // the group, gets Pop called on it.
            for (int i = 0; i < centerNeighbors.Length; i++)
            {
                IBubble neighbor = board.GetCell(centerNeighbors[i]);
                if (neighbor == null)
                    continue;
                neighbor.Pop();
            }
        }

        /// <summary>
        /// Runs the base pop first. It goes on to the center search only if the bubble is then
        /// neither scheduled to pop nor popped.
        /// </summary>
        public override void Pop()
        {
            base.Pop();
            if(isScheduledToPop || isPopped)
            {
                return;
            }
            FindCenterAndPopNpcBubble();            
        }

        bool IsNeighbor(IBubble bubble)
        {
            for (int i = 0; i < neighbors.Length; i++)
            {
                if (neighbors[i].col == bubble.col && neighbors[i].row == bubble.row)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the neighbor cache from the current col and row at the start of every turn, so
        /// the ring follows the bubble if its grid position has changed. The six-slot array is
        /// allocated only the first time.
        /// </summary>
        public void OnTurnStart()
        {
            if (neighbors == null)
            {
                this.neighbors = new VectorHex[6];
                for (int i = 0; i < neighbors.Length; i++)
                {
                    neighbors[i] = new VectorHex();
                }
            }

            VectorHex hex = VectorHex.FromColumnRowCoordinates(col, row);
            VectorHex.GetNeighborsNonAlloc(hex, neighbors);
        }

        /// <summary>
        /// Non-center members finish their drop at once. The center plays the fly-to-HUD sequence:
        /// fall and blend toward the objective slot for 1.25 s while shrinking, snap to the slot,
        /// then pop. Its drop ends only after its pop animation finishes. If it finds no HUD
        /// target, it falls back to the base drop.
        /// </summary>
        protected override IEnumerator DropSequenceRoutine()
        {
            if (isCenter == false)
            {
                DispatchDropEndEvent();
                yield break;
            }

            // the bubbles are a children of board, which is a canvas, so bubble canvas renderers
            // wont have sorting layers. Find one
            Renderer bubbleArtRenderer = bubbleArt.GetComponentInChildren<Renderer>();
            // Moves the art renderer onto layer 5 and the "OnTop" sorting layer, and the root onto
            // layer 10, so the flying art can draw above the other board art.
            bubbleArtRenderer.gameObject.layer = 5;
            bubbleArtRenderer.sortingLayerName = "OnTop";

            this.gameObject.layer = 10;

            float yAcceleration = 0f;

            float elapsedTime = 0f;
            // Looks up the HUD slot for the chest item. The flight ends there.
            LannodexGameplayHud gameplayHud = FindObjectOfType<LannodexGameplayHud>();
            RectTransform targetTransform = gameplayHud.itemObjectiveHud.GetItemTransform("RainbowChest");
            if (targetTransform == null)
            {
                LogIt.Error("NpcBubble", "could not find a target");
                yield return StartCoroutine(base.DropSequenceRoutine());
                yield break;
            }

            // The scale curve starts at 1.4 times the current scale, so the bubble grows at once
            // on the first frame and then shrinks to 0.3 times. At 0.625 s the linear factor is
            // 0.5, which gives 0.85 times the original scale.
            Vector3 startScale = 1.4f * this.transform.localScale;
            Vector3 targetScale = 0.3f * this.transform.localScale;
            while (elapsedTime < 1.25f)
            {
                // yAcceleration builds up gravity times frame time like a velocity, so the fall
                // speeds up each frame before it is blended with the target.
                yAcceleration += Physics2D.gravity.y * Time.deltaTime;
                Vector3 newPosition = this.transform.position;
                newPosition.y = newPosition.y + 2f * yAcceleration * Time.deltaTime;

                // The eased factor is the weight given to the HUD target over the freshly fallen
                // position, so the Lerp moves the bubble from falling toward the slot as time
                // passes.
                float t = Interpolate.EaseInExpo(0f, 1f, elapsedTime, 1.25f);
                transform.position = Vector3.Lerp(newPosition, targetTransform.position, t);

                // Scale uses a plain linear factor of elapsed time over 1.25 s, clamped to 0..1,
                // apart from the position easing.
                t = Mathf.Clamp(elapsedTime / 1.25f, 0f, 1f);
                transform.localScale = Vector3.Lerp(startScale, targetScale, t);

                elapsedTime += Time.deltaTime;
                yield return null;

                // The bubble can be deactivated while the coroutine waits a frame. If that
                // happens, the routine stops without raising the drop events.
                if (this.gameObject.activeInHierarchy == false)
                {
                    LogIt.Error(this, "Unexpected destroy during tween.");
                    yield break;
                }
            }
            // Snaps exactly onto the target, because the loop ends on the last frame before 1.25 s
            // and may stop short of it.
            this.transform.position = targetTransform.position;

            // Waits one frame after the snap before raising the reached-target event, then checks
            // again that the object is still active.
            yield return null;
            if (this.gameObject.activeInHierarchy == false)
            {
                LogIt.Error(this, "Unexpected destroy between drop and pop.");
                yield break;
            }

            DispatchReachedTargetEvent();

            // The pop animation has to finish before DispatchDropEndEvent runs, so listeners see
            // the drop end only after the chest has popped.
            yield return StartCoroutine(PopAnimationSequence());
            if (this.gameObject.activeInHierarchy == false)
            {
                LogIt.Error(this, "Unexpected destroy after drop and pop.");
                yield break;
            }
            DispatchDropEndEvent();
        }
    }
}
