/*
 * Board bubble that switches between active and inactive at every turn end. While active, it
 * covers each occupied neighbouring cell with a cloud object, within one ring when Radius is 1 or
 * two rings when it is 2. OnTurnStart rebuilds the neighbour set into reused buffers and then
 * calls UpdateAnimator, which destroys the listed clouds and, if active, spawns new ones, using an
 * obstacle or a regular prefab per cell. Load, GetSaveData and UpdateAttributes carry the radius
 * and active flag, and Load and UpdateAttributes refresh sprites and animator afterwards. Pop and
 * Drop switch it off first so its clouds are removed, and it pops itself when a touched bubble is
 * adjacent.
 */
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class LannodexMagicCauldronBubble : BaseBubble, IHandleTurnEnd, IHandleTurnStart, IHandleBubbleTouchBeforeActivation
    {
        /// <summary>
        /// Save-data keys; GetSaveData writes these and Load reads them back.
        /// </summary>
        private const string saveDataCauldronActiveKey = "isCauldronActive";
        private const string saveDataCauldronRadiusKey = "CauldronRadius";


        [Header("Magic Cauldron Bubble")]
        [SerializeField] private GameObject m_artPrefab;
        /// <summary>
        /// Cloud used for cells that IsBubbleObstacle reports as obstacles.
        /// </summary>
        [SerializeField] private GameObject m_obstacleBehindCloudPrefab;

        /// <summary>
        /// Cloud for every other non-empty cell; OnSpawn preloads ten of these into the pool.
        /// </summary>
        [SerializeField] private GameObject m_regularBubbleBehindCloudPrefab;


        [Header("Level Editor")]
        [SerializeField] private RuntimeAnimatorController m_editorAnimController;


        private Animator m_bubbleArtAnimator;

        private LannodexMagicCauldronBubbleArtPoolable m_bubbleArtComponent;


        /// <summary>
        /// Clouds spawned by UpdateAnimator while active; they are destroyed and the list cleared
        /// each time it runs, before any new clouds are spawned.
        /// </summary>
        private List<GameObject> m_objectsBehindCloud = new List<GameObject>();


        /// <summary>
        /// Only the value 2 adds the second ring in FindNeighbors, so any other value covers just
        /// the six adjacent cells. UpdateSprites uses it minus one as a sprite index.
        /// </summary>
        private int m_radius = 1;
        /// <summary>
        /// A set, so cells reached from several first-ring neighbours count once; it is filled only
        /// by FindNeighbors and is empty until the first turn start.
        /// </summary>
        private HashSet<VectorHex> m_neighbors;
        private bool m_isActive;

        /// <summary>
        /// Six-slot buffer that GetNeighborsNonAlloc fills with the adjacent cells.
        /// </summary>
        private VectorHex[] m_immediateNeighbors;
        /// <summary>
        /// m_farNeighbors[i] holds the six neighbours of m_immediateNeighbors[i], so radius 2 reads
        /// 36 cells with no new arrays.
        /// </summary>
        private VectorHex[][] m_farNeighbors;

        public bool IsActive
        {
            get { return m_isActive; }
            set { m_isActive = value; }
        }


        public int Radius
        {
            get { return m_radius; }
            set { m_radius = value; }
        }

        public override void OnSpawn()
        {
            SetArt(m_artPrefab, artPlacement);

            // bubbleArt is the instance made by SetArt above, so SetArt has to run before these
            // lookups.
            m_bubbleArtAnimator = bubbleArt.GetComponent<Animator>();
            if (m_bubbleArtAnimator == null)
            {
                Debug.LogError("LannodexMagicCauldronBubble was expecting an animator on it's art!");
            }

            m_bubbleArtComponent = bubbleArt.GetComponent<LannodexMagicCauldronBubbleArtPoolable>();
            if (m_bubbleArtComponent == null)
            {
                Debug.LogError("LannodexMagicCauldronBubble was expecting a LannodexMagicCauldronBubbleArtPoolable on its art!");
            }


            // The null checks mean the set and buffers are created on the first spawn only and are
            // kept when the object spawns again.
            if (m_neighbors == null)
            {
                m_neighbors = new HashSet<VectorHex>();
            }

            if (m_immediateNeighbors == null)
            {
                m_immediateNeighbors = new VectorHex[6];
                for (int i = 0; i < m_immediateNeighbors.Length; i++)
                {
                    m_immediateNeighbors[i] = new VectorHex();
                }
            }

            if (m_farNeighbors == null)
            {
                // we use these objects to get the 2nd level neighbors
                m_farNeighbors = new VectorHex[6][];
                for (int i = 0; i < m_farNeighbors.Length; i++)
                {
                    m_farNeighbors[i] = new VectorHex[6];
                    
                    for (int j = 0; j < 6; j++)
                    {
                        m_farNeighbors[i][j] = new VectorHex();
                    }
                }
            }


            base.OnSpawn();
            
            PoolManager.PreloadObjects(m_regularBubbleBehindCloudPrefab, 10);

        }

        /// <summary>
        /// Radius goes through Convert.ToInt32, so any boxed numeric type works (a long 2 becomes
        /// 2). The active flag is unboxed with a (bool) cast, so it must be stored as a boolean.
        /// Art and animator are then refreshed to match the loaded values.
        /// </summary>
        public override void Load(Dictionary<string, object> saveData)
        {
            base.Load(saveData);

            object outObj = null;
            if (saveData.TryGetValue(saveDataCauldronRadiusKey, out outObj))
            {
                m_radius = Convert.ToInt32(outObj);
            }

            if (saveData.TryGetValue(saveDataCauldronActiveKey, out outObj))
            {
                m_isActive = Convert.ToBoolean((bool)outObj);
            }

            UpdateEditorArt();
            UpdateArt();
            UpdateAnimator();
        }

        public override Dictionary<string, object> GetSaveData()
        {
            var saveData = base.GetSaveData();

            // These entries are added on top of the base data under the same keys Load reads.
            saveData[saveDataCauldronActiveKey] = IsActive;
            saveData[saveDataCauldronRadiusKey] = Radius;

            return saveData;
        }

        public override void Drop()
        {
            // Switching off before base.Drop makes UpdateAnimator destroy all clouds while this
            // bubble still runs.
            if (IsActive)
            {
                IsActive = false;
                UpdateAnimator();
            }

            base.Drop();
        }

        public override void Pop()
        {
            // Same as Drop: clouds are cleared before the base pop logic.
            if (IsActive)
            {
                IsActive = false;
                UpdateAnimator();
            }

            base.Pop();
        }

        /// <summary>
        /// Neighbours are recomputed from the current Position every turn, and the animator refresh
        /// then rebuilds the clouds for that set if active.
        /// </summary>
        public void OnTurnStart()
        {
            FindNeighbors();

            UpdateAnimator();
        }

        /// <summary>
        /// Flipping each turn end makes the cauldron active on every other turn; clouds are rebuilt
        /// from the set found at the last turn start.
        /// </summary>
        public void OnTurnEnd()
        {
            IsActive = !IsActive;
            UpdateAnimator();
        }

        public void OnBubbleTouchBeforeActivation(IBubble bubble)
        {
            // Ignored once already popped or queued to pop, so the same touch cannot pop it twice.
            if (isPopped || isScheduledToPop)
            {
                return;
            }

            // Only direct adjacency counts here; Radius has no effect on this trigger.
            if (Position.IsNeighbor(bubble.Position))
            {
                Pop();
            }
        }


        /// <summary>
        /// A cell is empty when its list is null or empty, or when its single bubble is of type
        /// Unsupported. With two or more stacked bubbles the caller passes bubble as null, so the
        /// result is false.
        /// </summary>
        private bool IsBubbleEmpty(IBubble bubble, List<IBubble> bubbles)
        {
            bool isEmpty = false;

            if (bubbles != null)
            {
                if (bubbles.Count == 0)
                {
                    isEmpty = true;
                }
                else
                {
                    if (bubble != null)
                    {
                        if (bubble.bubbleType == BubbleType.Unsupported)
                        {
                            isEmpty = true;
                        }
                    }
                }
            }
            else
            {
                isEmpty = true;
            }

            return isEmpty;
        }

        /// <summary>
        /// Two or more stacked bubbles always count as an obstacle. A single bubble counts when its
        /// type is neither Unsupported nor NormalColored. In those two types, a SmurfsIceBubble
        /// counts only while it is not revealed. A null list gives false, but the caller has
        /// already treated it as empty.
        /// </summary>
        private bool IsBubbleObstacle(IBubble bubble, List<IBubble> bubbles)
        {
            bool isObstacle = false;

            if (bubbles != null)
            {
                if (bubbles.Count > 1)
                {
                    isObstacle = true;
                }
                else
                {
                    if (bubble != null)
                    {
                        if (bubble.bubbleType != BubbleType.Unsupported && bubble.bubbleType != BubbleType.NormalColored)
                        {
                            isObstacle = true;
                        }
                        else if (bubble is SmurfsIceBubble)
                        {
                            isObstacle = !(bubble as SmurfsIceBubble).isRevealed;
                        }
                    }
                }
            }

            return isObstacle;
        }

        /// <summary>
        /// m_neighbors is cleared first, so only cells around the current position and radius
        /// stay in the set.
        /// </summary>
        private void FindNeighbors()
        {
            m_neighbors.Clear();
            // Fills the preallocated six-slot buffer with the cells adjacent to Position.
            Position.GetNeighborsNonAlloc(m_immediateNeighbors);

            if (m_immediateNeighbors != null)
            {
                m_neighbors.UnionWith(m_immediateNeighbors);

                if (Radius == 2)
                {
                    // With radius 2 the union takes 6 + 36 entries, and the overlaps collapse in
                    // the set. The ring around each neighbour also contains this bubble's own
                    // cell.
                    for (int i = 0; i < m_immediateNeighbors.Length; i++)
                    {
                        // we are doing a few things at once here...
                        // so after this method is executed we would have all the second order neighbors in m_farNeighbors

                        VectorHex.GetNeighborsNonAlloc(m_immediateNeighbors[i], m_farNeighbors[i]);
                        m_neighbors.UnionWith(m_farNeighbors[i]);
                    }
                }
            }

            // Removed last because the second ring includes the centre, and the cauldron must not
            // place a cloud on itself.
            m_neighbors.Remove(Position);
        }


        /// <summary>
        /// Sets both values without going through save data, then refreshes sprites and animator
        /// the same way Load does.
        /// </summary>
        public void UpdateAttributes(int radius, bool isActive)
		{
			m_radius = radius;
			m_isActive = isActive;

			UpdateEditorArt();
			UpdateArt();
			UpdateAnimator();
		}

        private void UpdateArt()
        {
            if (m_bubbleArtComponent != null)
            {
                // Radius 1 shows sprite 0, radius 2 shows sprite 1.
                m_bubbleArtComponent.UpdateSprites(Radius);
            }
        }

        private void UpdateAnimator()
        {
            // These strings must match the parameter names in the art's animator controller.
            m_bubbleArtAnimator.SetBool("IsCauldronActive", IsActive);
            m_bubbleArtAnimator.SetInteger("CaulronType", Radius);

            LogIt.Log(this, "UpdateAnimator IsActive:" + IsActive + " Radius:" + Radius);

            // Every call while active replaces any listed clouds with a fresh cloud for each
            // occupied neighbour cell.
            if (IsActive)
            {
                for (int i = 0; i < m_objectsBehindCloud.Count; i++)
                {
                    GameObject.Destroy(m_objectsBehindCloud[i]);
                }
                m_objectsBehindCloud.Clear();

                foreach (VectorHex target in m_neighbors)
                {

                    IBubble bubble = null;
                    // The bubble is taken only when the cell holds exactly one entry; stacked
                    // cells keep it null and are judged by their count alone.
                    List<IBubble> bubbles = board.GetCells(target);
                    if (bubbles != null && bubbles.Count == 1)
                    {
                        bubble = bubbles[0];
                    }

                    if (!IsBubbleEmpty(bubble, bubbles))
                    {
                        GameObject go = null;

                        if (IsBubbleObstacle(bubble, bubbles))
                        {
                            // use obstacle prefab
                            go = GameObject.Instantiate(m_obstacleBehindCloudPrefab);
                        }
                        else
                        {
                            // use regular bubble prefab
                            go = GameObject.Instantiate(m_regularBubbleBehindCloudPrefab);
                        }

                        // Clouds are parented to the board's bubble container and placed at the
                        // target cell's local position, so they sit over that cell.
                        go.transform.parent = board.bubbleContainer;
                        go.transform.localPosition = board.GetLocalPosition(target);
                        m_objectsBehindCloud.Add(go);
                    }
                }
            }
            else
            {
                // When inactive, every cloud from earlier calls is destroyed.
                for (int i = 0; i < m_objectsBehindCloud.Count; i++)
                {
                    GameObject.Destroy(m_objectsBehindCloud[i]);
                }
                m_objectsBehindCloud.Clear();
            }
        }

        private void UpdateEditorArt()
        {
            
        }

    }
}
