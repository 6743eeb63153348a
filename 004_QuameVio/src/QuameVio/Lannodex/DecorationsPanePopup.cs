/*
 * Builds a scrollable grid of inventory items for decoration NPCs and sets each one's locked or
 * unlocked state from saved player data. CreateDecorations must run first: it instantiates one
 * item per graphic-database entry whose smurf data has the DECORATION type, and every other method
 * only walks that item list. InitPane unlocks items the player has unlocked or collected, flags
 * the ones not yet seen, and remembers the last such item; CenterOnLastUnlocked then scrolls to
 * that item, plays its unlock sequence and clears it. CreateUnlockedSmurfsList rebuilds the public
 * list of unlocked decoration ids by the same unlock rule. The pane is shown and hidden by setting
 * a canvas group's alpha.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class DecorationsPanePopup : MonoBehaviour
    {
        /// <summary>
        /// Tag passed to LogIt.Error for this pane's messages.
        /// </summary>
        private const string className = "SmurfsPanePopup";

        [SerializeField]
        private InventorySmurfItem m_individualSmurfItem;
        [SerializeField]
        private CollectionNpcGraphicDatabase m_graphicDatabase;
        [SerializeField]
        private SmurfDatabase m_smurfDatabase;

        [SerializeField]
        private ScrollRect scrollRect;

        [SerializeField]
        private Transform m_gridParent;

        [SerializeField]
        private CanvasGroup m_actualDecorationsPaneCG;

        /// <summary>
        /// Filled only by InitializeDecorations, which appends, and read by every other method that
        /// walks the grid.
        /// </summary>
        private readonly List<InventorySmurfItem> m_inventoryDecorations = new List<InventorySmurfItem>();
        /// <summary>
        /// Set by InitPane to the last item in list order that is unlocked but not yet seen;
        /// cleared by CenterOnLastUnlocked.
        /// </summary>
        private InventorySmurfItem m_lastRecentlyUnlockedDecoration;
        /// <summary>
        /// Replaced with a new list on each CreateUnlockedSmurfsList call, so the getter returns
        /// whichever list is current when it is read.
        /// </summary>
        private List<string> m_unlockedDecorations = new List<string>();
        public List<string> UnlockedDecorationsList { get { return m_unlockedDecorations; } }

        public void CreateDecorations()
        {
            // When first creating the decorations tab, pass all the npcs
            // to be created.
            InitializeDecorations();
        }

        public void CreateUnlockedSmurfsList()
        {
            SmurfsSaveService saveService = SmurfsSaveService.Instance;
            m_unlockedDecorations = new List<string>();
            // Passes the highest completed level index plus one, so with index 4 completed the
            // database is asked for index 5.
            List<string> collectedIds = m_smurfDatabase.GetCollectedNpcIds(saveService.playerData.highestLevelCompletedIndex + 1);

            for (int i = 0; i < m_inventoryDecorations.Count; i++)
            {
                string id = m_inventoryDecorations[i].NpcId;
                // An id counts as unlocked if either the saved unlocked list or the collected list
                // contains it.
                if (saveService.playerData.unlockedNPCs.Contains(id) || collectedIds.Contains(id))
                {
                    m_unlockedDecorations.Add(id);
                }
            }

        }

        private void InitializeDecorations()
        {
            // Only entries whose id resolves in the smurf database and whose type is DECORATION
            // get an item; all other entries are skipped without logging.
            for (int i = 0; i < m_graphicDatabase.npcGraphicData.Length; i++)
            {
                SmurfData tempSmurfData;
                if (m_smurfDatabase.TryGetSmurfData(m_graphicDatabase.npcGraphicData[i].npcId, out tempSmurfData) && tempSmurfData.npcType == NpcType.DECORATION)
                {
                    InventorySmurfItem inventoryItem = Instantiate(m_individualSmurfItem, Vector3.zero, Quaternion.identity, m_gridParent);
                    // Instantiate places the item at world zero, so its local position is reset
                    // here to put it at the grid parent's origin instead.
                    inventoryItem.transform.localPosition = Vector3.zero;
                    inventoryItem.InitItem(tempSmurfData);
                    m_inventoryDecorations.Add(inventoryItem);
                }
            }
        }

        /// <summary>
        /// Must follow CreateDecorations; the item it records is later consumed by
        /// CenterOnLastUnlocked.
        /// </summary>
        public void InitPane() // when it's show
        {
            SmurfsSaveService saveService = SmurfsSaveService.Instance;
            List<string> collectedIds = m_smurfDatabase.GetCollectedNpcIds(saveService.playerData.highestLevelCompletedIndex + 1);

            for (int i = 0; i < m_inventoryDecorations.Count; i++)
            {
                InventorySmurfItem inventoryItem = m_inventoryDecorations[i];
                // Items whose id the database no longer knows are logged and left in whatever
                // state they were in.
                if (m_smurfDatabase.NpcExists(inventoryItem.NpcId))
                {
                    SmurfData tempSmurfData;
                    if (m_smurfDatabase.TryGetSmurfData(inventoryItem.NpcId, out tempSmurfData))
                    {
                        // Found the data, unlocks the item

                        if (saveService.playerData.unlockedNPCs.Contains(inventoryItem.NpcId) ||
                            collectedIds.Contains(inventoryItem.NpcId))
                        {
                            // Not yet in the saved decorations-seen list means newly unlocked;
                            // this only reads that list and does not add the id to it.
                            bool isRecentlyUnlocked = !saveService.playerData.decorationsSeenInventory.Contains(inventoryItem.NpcId);
                            if (isRecentlyUnlocked)
                            {
                                // Later matches overwrite earlier ones, so only the last
                                // qualifying item in list order gets centered on.
                                m_lastRecentlyUnlockedDecoration = inventoryItem;
                            }

                            inventoryItem.UnlockSmurf(isRecentlyUnlocked);
                            
                        }
                        else
                        {
                            inventoryItem.LockSmurf();
                        }

                    }
                    else
                    {
                        //Data not found, locks the item
                        inventoryItem.LockSmurf();
                    }
                }
                else
                {
                    LogIt.Error(className, "Why is this smurf created if it does not exist in database. ID:" + inventoryItem.NpcId);
                    continue;
                }
            }
        }

        public void DisableActualPane()
        {
            m_actualDecorationsPaneCG.alpha = 0;
        }

        public void EnableActualPane()
        {
            m_actualDecorationsPaneCG.alpha = 1;
        }

        public void CenterOnLastUnlocked()
        {
            if (m_lastRecentlyUnlockedDecoration != null)
            {
                CenterOnItem(m_lastRecentlyUnlockedDecoration.transform);
                m_lastRecentlyUnlockedDecoration.ShowUnlockSequence();
            }

            // Cleared even when already null, so a second call does nothing until InitPane records
            // another item.
            m_lastRecentlyUnlockedDecoration = null;
        }

        /// <summary>
        /// First moves the content in world space by the target's negative world y, then clamps it.
        /// The content's corners are measured in the scroll rect's local space. If the content's
        /// bottom sits above the scroll rect's bottom, the content moves down by the gap;
        /// otherwise, if its top sits below the scroll rect's top, it moves up by that gap.
        /// </summary>
        private void CenterOnItem(Transform target)
        {
            float _contentYPos = 0;
            var pos = target.position;
            // For example, a target at world y 3 moves the content down 3 units, and since the
            // target moves with the content it lands at world y 0.
            _contentYPos = -pos.y;
            var content_anchorPositon = scrollRect.content;
            content_anchorPositon.position += new Vector3(0f, _contentYPos, 0f);

            // This is the scroll rect's own rect, used below as the visible area against which the
            // content is clamped.
            RectTransform contentPanel = scrollRect.GetComponent<RectTransform>();
            Bounds contentBounds = new Bounds(contentPanel.rect.center, contentPanel.rect.size);

            Vector3 cMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 cMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);

            Matrix4x4 worldToLocal = contentPanel.worldToLocalMatrix;
            Vector3[] corners = new Vector3[4];
            scrollRect.content.GetWorldCorners(corners);
            for (int j = 0; j < 4; j++)
            {
                Vector3 v3 = worldToLocal.MultiplyPoint3x4(corners[j]);

                cMin = Vector3.Min(v3, cMin);
                cMax = Vector3.Max(v3, cMax);
            }

            Bounds viewBounds = new Bounds(cMin, Vector3.zero);
            viewBounds.Encapsulate(cMax);

            // For example, content spanning -50..400 against an area of -200..200 has a minimum of
            // -50, which is above -200, so the content moves down by 150.
            if (viewBounds.min.y > contentBounds.min.y)
            {
                float newY = viewBounds.min.y - contentBounds.min.y;
                scrollRect.content.anchoredPosition -= Vector2.up * newY;
            }
            else if (viewBounds.max.y < contentBounds.max.y)
            {
                float offsetY = contentBounds.max.y - viewBounds.max.y;
                scrollRect.content.anchoredPosition += Vector2.up * offsetY;
            }
        }

    }
}
