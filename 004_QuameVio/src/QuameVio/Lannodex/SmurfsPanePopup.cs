/*
 * Builds and refreshes the inventory grid of smurf items. CreateSmurfs instantiates one item per
 * graphic-database entry that has smurf data and the SMURF type, placing base-game ones under the
 * mission grid and the rest under the event grid, and keeps all of them in one list. InitPane and
 * CreateUnlockedSmurfsList then check save data against that list, so they need CreateSmurfs to
 * run first. InitPane also records the last newly unlocked item, which CenterOnLastUnlocked
 * scrolls to, animates and clears.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class SmurfsPanePopup : MonoBehaviour
    {
        public List<string> UnlockedSmurfsList { get { return m_unlockedSmurfs; } }

        [SerializeField] private InventorySmurfItem m_individualSmurfItem;
        [SerializeField] private CollectionNpcGraphicDatabase m_graphicDatabase;
        [SerializeField] private SmurfDatabase m_smurfDatabase;
        [SerializeField] private RectTransform m_missionGridParent;
        [SerializeField] private RectTransform m_eventSmurfsGridParent;
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private CanvasGroup m_actualSmurfsPaneCG;

        /// <summary>
        /// Every created item, mission ones first and then event ones, each group in
        /// graphic-database order; the later passes loop over this list.
        /// </summary>
        private readonly List<InventorySmurfItem> m_inventorySmurfs = new List<InventorySmurfItem>();
        /// <summary>
        /// Set by InitPane to the last item in list order whose id is unlocked but not yet seen;
        /// cleared by CenterOnLastUnlocked.
        /// </summary>
        private InventorySmurfItem m_lastRecentlyUnlockedSmurf;
        private List<string> m_unlockedSmurfs = new List<string>();

        public void CreateSmurfs()
        {
            InitializeMissionSmurfs();
            InitializeEventSmurfs();
        }

        public void CreateUnlockedSmurfsList()
        {
            // A new list on each call, so repeated calls don't duplicate ids; anyone holding the
            // old list through the property keeps the stale one.
            m_unlockedSmurfs = new List<string>();
            var save = SmurfsSaveService.Instance;
            // An id counts as unlocked if it is saved as unlocked or returned for
            // highestLevelCompletedIndex + 1; for example, index 4 passes 5.
            var collectedSmurfsFromLevel = m_smurfDatabase.GetCollectedNpcIds(save.playerData.highestLevelCompletedIndex + 1);

            for (var i = 0; i < m_inventorySmurfs.Count; i++)
            {
                var item = m_inventorySmurfs[i];
                var smurfId = item.NpcId;
                
                if (save.playerData.unlockedNPCs.Contains(smurfId) || collectedSmurfsFromLevel.Contains(smurfId))
                    m_unlockedSmurfs.Add(smurfId);
            }
        }

        private void InitializeMissionSmurfs()
        {
            for (var i = 0; i < m_graphicDatabase.npcGraphicData.Length; i++)
            {
                if (!m_smurfDatabase.TryGetSmurfData(m_graphicDatabase.npcGraphicData[i].npcId, out SmurfData data))
                    continue;
                
                // Only base-game unlock types of NPC type SMURF go to the mission grid; the event
                // pass takes the other unlock types, so no entry lands in both grids.
                if (data.smurfUnlockType != SmurfData.SmurfUnlockType.BASEGAME || data.npcType != NpcType.SMURF)
                    continue;

                var createdItem = Instantiate(m_individualSmurfItem, Vector3.zero, Quaternion.identity, m_missionGridParent);
                // Local position is reset after parenting so the item starts at the grid parent's
                // origin.
                createdItem.transform.localPosition = Vector3.zero;
                createdItem.InitItem(data);
                m_inventorySmurfs.Add(createdItem);
            }
        }

        private void InitializeEventSmurfs()
        {
            var save = SmurfsSaveService.Instance;
            var collectedSmurfsFromLevel = m_smurfDatabase.GetCollectedNpcIds(save.playerData.highestLevelCompletedIndex + 1);

            for (var i = 0; i < m_graphicDatabase.npcGraphicData.Length; i++)
            {
                if (!m_smurfDatabase.TryGetSmurfData(m_graphicDatabase.npcGraphicData[i].npcId, out SmurfData data))
                    continue;
                
                if (data.smurfUnlockType == SmurfData.SmurfUnlockType.BASEGAME || data.npcType != NpcType.SMURF)
                    continue;

                var createdItem = Instantiate(m_individualSmurfItem, Vector3.zero, Quaternion.identity, m_eventSmurfsGridParent);
                createdItem.transform.localPosition = Vector3.zero;
                createdItem.InitItem(data);
                m_inventorySmurfs.Add(createdItem);
            }
        }

        public void InitPane()
        {
            var save = SmurfsSaveService.Instance;
            var collectedSmurfsFromLevel = m_smurfDatabase.GetCollectedNpcIds(save.playerData.highestLevelCompletedIndex + 1);

            for (var i = 0; i < m_inventorySmurfs.Count; i++)
            {
                var smurfInItem = m_inventorySmurfs[i];
                // Ids missing from the database are logged and left as they are, neither locked
                // nor unlocked.
                if (!m_smurfDatabase.NpcExists(smurfInItem.NpcId))
                {
                    LogIt.Error("SmurfsPanePopup", "Why is this smurf created if it does not exist in database. ID:" + smurfInItem.NpcId);
                    continue;
                }
                
                // If the data can't be fetched even though the id exists, the item is shown
                // locked.
                if (!m_smurfDatabase.TryGetSmurfData(smurfInItem.NpcId, out SmurfData data))
                {
                    smurfInItem.LockSmurf();
                    continue;
                }
                    
                if (save.playerData.unlockedNPCs.Contains(smurfInItem.NpcId) || collectedSmurfsFromLevel.Contains(smurfInItem.NpcId))
                {
                    // True when the id is not yet in smurfsSeenInventory; such items get the
                    // unlock highlight and become the centering target, with the last one in list
                    // order winning.
                    var seen = !save.playerData.smurfsSeenInventory.Contains(smurfInItem.NpcId);
                    smurfInItem.UnlockSmurf(seen);
                    if (seen)
                        m_lastRecentlyUnlockedSmurf = smurfInItem;
                }
                else
                {
                    smurfInItem.LockSmurf();
                }
            }
        }

        public void CenterOnLastUnlocked()
        {
            if (m_lastRecentlyUnlockedSmurf != null)
            {
                CenterOnItem(m_lastRecentlyUnlockedSmurf.transform);
                
                m_lastRecentlyUnlockedSmurf.ShowUnlockSequence();
            }

            // Cleared even when null, so the unlock sequence plays only once per InitPane.
            m_lastRecentlyUnlockedSmurf = null;
        }

        public void DisableActualPane() { m_actualSmurfsPaneCG.alpha = 0; }
        public void EnableActualPane() { m_actualSmurfsPaneCG.alpha = 1; }

        private void CenterOnItem(Transform target)
        {
            // Moves the content up by the target's world y, which brings the target to world y 0;
            // for example, a target at y -300 moves the content up 300.
            var offsetY = -target.position.y;
            scrollRect.content.position += Vector3.up * offsetY;

            var viewport = scrollRect.GetComponent<RectTransform>();
            var viewportBounds = new Bounds(viewport.rect.center, viewport.rect.size);
            // Extreme starting values let the first corner set both vectors; they collect the
            // per-axis minimum and maximum of the content corners in the viewport's local space.
            var topLeft = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var bottomRight = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            var localSpace = viewport.worldToLocalMatrix;
            var corners = new Vector3[4];
            scrollRect.content.GetWorldCorners(corners);
            for (var i = 0; i < 4; i++)
            {
                var localSpacePos = localSpace.MultiplyPoint3x4(corners[i]);
                topLeft = Vector3.Min(localSpacePos, topLeft);
                bottomRight = Vector3.Max(localSpacePos, bottomRight);
            }

            var contentBounds = new Bounds(topLeft, Vector3.zero);
            contentBounds.Encapsulate(bottomRight);

            // After the jump, the content is clamped back on one side only: if its bottom sits 40
            // above the viewport bottom it moves down 40, or else if its top sits below the
            // viewport top it moves up by that gap.
            if (contentBounds.min.y > viewportBounds.min.y)
            {
                // Content is showing black space on the bottom.
                var yOffset = contentBounds.min.y - viewportBounds.min.y;
                scrollRect.content.anchoredPosition -= Vector2.up * yOffset;
            }
            else if (contentBounds.max.y < viewportBounds.max.y)
            {
                // Content is showing black space on the top.
                var yOffset = viewportBounds.max.y - contentBounds.max.y;
                scrollRect.content.anchoredPosition += Vector2.up * yOffset;
            }
        }
    }
}
