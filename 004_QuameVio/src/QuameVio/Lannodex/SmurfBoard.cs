/*
 * Extends the bubble-shooter board with super-smurf presentation and with a free-cell search used
 * by the aim line. ShowSuperSmurfAnim picks a serialized SuperSmurf entry by type, stores its
 * sounds and starts a coroutine that loads the animation and instantiates it under
 * m_smurfAnimParent. GetNearestAvailableIndexFromWorldPoint converts a world point to
 * container-local space, then returns either the cell under the point or its nearest free
 * neighbour. TurnLocks is created in Init, so Init must run before the set is used.
 */
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;
using Spine.Unity;
using QuameVio;

namespace QuameVio.Lannodex
{
    public class SmurfBoard : QuameVio.BubbleShooter.Board
    {
        /// <summary>
        /// Searched linearly by superType; the first match wins.
        /// </summary>
        [SerializeField] private SuperSmurf[] m_smurfs;

        public event Action<IBubble> SuperActivated;

        public HashSet<string> TurnLocks { get; private set; }
        
        [SerializeField]
        private Transform m_smurfAnimParent;

        [SerializeField] private Renderer m_topBorderRenderer;

        public BaseNpcAnimationController smurfAnim { get; private set; }

        public AudioClip smurfSfxWin { get; private set; }

        public AudioClip smurfSfxSuper { get; private set; }

        [Serializable]
        struct SuperSmurf
        {
            public string superType;
            public string animResourcePath;
            public LocalizedAudio sfxWin;
            public LocalizedAudio sfxSuper;
        }

        public override void Init()
        { 
            // The offset is lowered by one before base.Init runs.
            if (ByModelUtility.IsDeviceNeedsAdjustment())
            {
                topOfScreenOffset--;
            }
            base.Init();
            // A new set is created on every Init, so any earlier locks are dropped.
            TurnLocks = new HashSet<string>();
        }


        public override void Resize(int newColCount, int newRowCount)
        {
            base.Resize(newColCount, newRowCount);

            if (newRowCount % 2 == 0)
            {
            }
        }

        public void DoSmurfZoom()
        {
            Animator anim = m_smurfAnimParent.GetComponent<Animator>();
            anim.SetBool("Zoom", true);
        }

        /// <summary>
        /// A null bubble is logged, but the event is still raised with it.
        /// </summary>
        public void AnnounceSuperActivated(IBubble superBubble)
        {
            if (superBubble == null)
            {
                Debug.LogError("How is a null bubble activating a super?");
            }

            if (SuperActivated != null)
            {
                SuperActivated(superBubble);
            }
        }

        public void ShowSuperSmurfAnim(string superType)
        {
            SuperSmurf data = new SuperSmurf();
            bool found = false;
            foreach (SuperSmurf s in m_smurfs)
            {
                if (superType == s.superType)
                {
                    data = s;
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                LogIt.Warn(this, "Missing superType :" + superType + " in m_smurfs");
                return;
            }

            // The sounds are stored even when the path is empty and nothing is loaded.
            string animResourcePath = data.animResourcePath;
            smurfSfxSuper = data.sfxSuper.audio;
            smurfSfxWin = data.sfxWin.audio;
            if (string.IsNullOrEmpty(animResourcePath))
                return;

            StartCoroutine(LoadSuperSmurfAnimFromResources(animResourcePath));
        }

        private System.Collections.IEnumerator LoadSuperSmurfAnimFromResources(string animResourcePath)
        {
            if (string.IsNullOrEmpty(animResourcePath))
            {
                LogIt.Error("SmurfBoard", "null or empty animResourcePath");
                yield break;
            }
            
            // Loads asynchronously; the coroutine resumes once the request has completed.
            var animRequest = Resources.LoadAsync<BaseNpcAnimationController>(animResourcePath);
            yield return animRequest;
            var animPrefab = animRequest.asset as BaseNpcAnimationController;
            if (animPrefab == null)
            {
                LogIt.Error("SmurfBoard", "null animPrefab");
                yield break;
            }

            // Any existing instance is destroyed and replaced, so only one stays under the parent.
            if (smurfAnim != null)
            {
                LogIt.Error("SmurfBoard", "smurfAnim already exists.");
                Destroy(smurfAnim.gameObject);
            }
            smurfAnim = Instantiate(animPrefab, m_smurfAnimParent);
            // Resets the local transform so the instance sits at the parent's origin at unit
            // scale.
            smurfAnim.transform.localPosition = Vector3.zero;
            smurfAnim.transform.localScale = Vector3.one;
                
            Animator slideAnim = m_smurfAnimParent.GetComponent<Animator>();
            if (slideAnim != null)
            {
                // The slide-in trigger fires only if the parent has an Animator.
                slideAnim.SetTrigger("SlideIn");
            }
        }

        public bool GetNearestAvailableIndexFromWorldPoint(Vector2 worldPosition, List<int> ignoredBubbleTypes, out VectorHex gridPosition)
        {
            // Subtracts the container's position to get a local point; the local overload adds it
            // back when measuring distances.
            return GetNearestAvailableIndexFromLocalPoint(worldPosition - (Vector2) bubbleContainer.position, ignoredBubbleTypes, out gridPosition);
        }
        
        public bool GetNearestAvailableIndexFromLocalPoint(Vector2 localPosition, List<int> ignoredBubbleTypes, out VectorHex gridPosition)
        {
            // The out value is set here first, so a false result leaves it holding the index under
            // the point.
            gridPosition = GetIndexFromLocalPoint(localPosition);
            if (IsValidGridPosition(gridPosition) && GetCell(gridPosition) == null)
            {
                return true;
            }
            VectorHex[] neighbors = new VectorHex[6];
            gridPosition.GetNeighborsNonAlloc(neighbors);
            VectorHex neighborVH = new VectorHex();
            float? closestDistanceSquared = null;
            foreach (VectorHex neighbor in neighbors)
            {
                // Neighbours in rows above firstOccupiedRow are never chosen.
                if (neighbor.row < firstOccupiedRow)
                {
                    continue;
                }
                if (!IsValidGridPosition(neighbor))
                {
                    continue;
                }
                IBubble neighborBubble = GetCell(neighbor);
                // When ignoredBubbleTypes is null, every occupied neighbour is skipped.
                if (neighborBubble != null && (ignoredBubbleTypes == null || !ignoredBubbleTypes.Contains(neighborBubble.bubbleType)))
                {
                    continue;
                }
                Vector2 comp = (Vector2) bubbleContainer.position + localPosition;
                Vector2 neighborWorldPos = GetWorldPosition(neighbor);
                float distanceSquared = (neighborWorldPos - comp).sqrMagnitude;
                // Keeps the neighbour with the smallest squared distance to the point, and on a
                // tie the earlier one stays; for example, distances 0.8 and then 0.3 select the
                // second neighbour.
                if (closestDistanceSquared == null)
                {
                    closestDistanceSquared = distanceSquared;
                    neighborVH = neighbor;
                }
                else if (distanceSquared < closestDistanceSquared)
                {
                    neighborVH = neighbor;
                    closestDistanceSquared = distanceSquared;
                }
            }
            // True only when the cell under the point was free or at least one neighbour passed
            // every check.
            if (closestDistanceSquared != null)
            {
                gridPosition = neighborVH;
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
