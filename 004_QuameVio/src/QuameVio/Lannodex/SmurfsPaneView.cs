/*
 * Shows a scrolling grid of smurf cards and keeps live card objects only for cells inside the
 * viewport. SetupLayout sorts the view model's list, sizes the scroll content and stores one Rect
 * per item. On every scroll change, UpdateItems gives each visible index a card (reusing one from
 * the pool when possible) and returns hidden ones to the pool. RefreshView locks vertical
 * scrolling, rebuilds the layout and fills the viewport. If a newly unlocked smurf should be
 * badged, StartCenterItem scrolls to that card, plays its unlock sequence and then unlocks
 * scrolling; otherwise scrolling unlocks at once. Start must run before any refresh, because it
 * creates the collections that the layout code uses without null checks.
 */
using Newtonsoft.Json.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using QuameVio.Frameworks.Localization;
using QuameVio.Popups;
using QuameVio.Windowing;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class SmurfsPaneView : BaseView<ISmurfsPaneViewModel>
    {
        [SerializeField]
        private CanvasGroup m_actualSmurfsPaneCG;

        [SerializeField] 
        private RectTransform m_gridParent;

        [SerializeField] 
        private ScrollRect scrollRect;

        [SerializeField]
        private ContentSizeFitter m_contentSizeFitter;

        [SerializeField]
        private Button m_infoButton;
        
        [SerializeField] 
        private NpcItemView m_npcItemView;

        [Header("Layout Data")]
        [SerializeField] private RectOffset m_padding;
        [SerializeField] private Vector2 m_cellSize;
        [SerializeField] private Vector2 m_cellSpacing;
        [SerializeField] private int m_columnCount;
        
        /// <summary>
        /// One rect per entry of m_smurfsItemData, at the same index, holding the cell's top-left
        /// in content space with y negative going down.
        /// </summary>
        private List<Rect> m_cellGridLayout;
        /// <summary>
        /// Sorted copy of the view model's list; its indices are the keys used by m_cellGridLayout
        /// and m_instancedCells.
        /// </summary>
        private List<SmurfsPaneViewModel.SmurfsItemData> m_smurfsItemData;
        /// <summary>
        /// Index to active card, holding only the cells currently overlapping the viewport.
        /// </summary>
        private Dictionary<int, NpcItemView> m_instancedCells;
        /// <summary>
        /// Inactive cards kept for reuse, so scrolling rarely instantiates or destroys.
        /// </summary>
        private Queue<NpcItemView> m_objectPool;
        
        public Action LocationClickedEvent;

        /// <summary>
        /// Index of the card to badge and center, or -1 when there is none.
        /// </summary>
        private int m_recentlyUnlockIndex;

        private void Start()
        {
            m_instancedCells = new Dictionary<int, NpcItemView>();
            m_objectPool = new Queue<NpcItemView>();
            m_cellGridLayout = new List<Rect>();
			
			scrollRect.onValueChanged.AddListener(UpdateItems);

            // The object starts hidden after the scroll listener is wired.
            gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            scrollRect.onValueChanged.RemoveListener(UpdateItems);
        }

        public void HidePane()
        {
            m_actualSmurfsPaneCG.alpha = 0;
            // Cards are destroyed here rather than pooled, so the next SetupLayout starts with an
            // empty pool.
            RemoveAllSmurfs();
            if (m_infoButton)
                m_infoButton.onClick.RemoveListener(ViewModel.InfoButtonClicked);
        }

        private void RemoveAllSmurfs()
        {
            if (m_instancedCells != null)
            {
                foreach (var item in m_instancedCells)
                {
                    item.Value.PlaceClickedEvent -= PlaceSmurfNpc;
                    item.Value.ChangeLocationEvent -= HandleLocationClicked;
                    Destroy(item.Value.gameObject);
                }
                m_instancedCells.Clear();
            }
            
            if (m_objectPool != null)
            {
                foreach (var item in m_objectPool)
                {
                    Destroy(item.gameObject);
                }
                m_objectPool.Clear();
            }
            
            if (m_cellGridLayout != null)
            {
                m_cellGridLayout.Clear();
            }
        }

        private void SetupLayout()
        {
            if (m_infoButton)
                m_infoButton.onClick.AddListener(ViewModel.InfoButtonClicked);
            m_actualSmurfsPaneCG.alpha = 1;
            m_smurfsItemData = GetSortedSmurfsList(ViewModel.SmurfsList);

            Rect total = Rect.zero;

            // Columns times cell plus spacing, minus the spacing after the last column, plus
            // padding; e.g. padding 10/10, 3 columns, cell 100, spacing 20 gives 10 + 360 - 20 +
            // 10 = 360.
            total.width = m_padding.left + m_columnCount * (m_cellSize.x + m_cellSpacing.x) - m_cellSpacing.x + m_padding.right;
            // Row count is rounded up: 7 items in 3 columns makes 3 rows, so with padding 10/10,
            // cell 150 and spacing 20 the height is 10 + 510 - 20 + 10 = 510; with zero items only
            // padding minus one spacing remains.
            total.height = m_padding.top + Mathf.Ceil((float)m_smurfsItemData.Count / m_columnCount) * (m_cellSize.y + m_cellSpacing.y) - m_cellSpacing.y + m_padding.bottom;

            scrollRect.content.sizeDelta = total.size;

            m_recentlyUnlockIndex = -1;
            m_cellGridLayout.Clear();
            // The keys are copied first, because PoolItem removes entries from the dictionary and
            // changing a Dictionary while enumerating it throws.
            foreach (var index in new List<int>(m_instancedCells.Keys))
                PoolItem(index);
            for (int i = 0; i < m_smurfsItemData.Count; i++)
            {
                Rect rect = Rect.zero;
                // Column is i % columns and row is i / columns (integer division); with 3 columns,
                // i = 4 lands at column 1, row 1, giving x = 10 + 120 = 130 and y = -(10 + 170) =
                // -180.
                rect.x = m_padding.left + i % m_columnCount * (m_cellSize.x + m_cellSpacing.x);
                rect.y = -(m_padding.top + i / m_columnCount * (m_cellSize.y + m_cellSpacing.y));
                rect.width = m_cellSize.x;
                rect.height = m_cellSize.y;
            
                m_cellGridLayout.Add(rect);

                if (m_smurfsItemData[i].isUnlocked)
                {
                    var isRecentlyUnlockedSmurf = ViewModel.RecentlyUnlockedSmurfId == m_smurfsItemData[i].smurfId;
                    // A card is badged only when it is unlocked, matches the recently unlocked id
                    // and the view model allows badging.
                    if (isRecentlyUnlockedSmurf && ViewModel.ShouldBadge)
                    {
                        m_recentlyUnlockIndex = i;
                    }
                }
            }
        }

        // for object pooling
        private void UpdateItems(Vector2 scroll)
        {
            for (int i = 0; i < m_cellGridLayout.Count; i++)
            {
                Rect rect = m_cellGridLayout[i];
                // Converts the stored rect into viewport terms by adding the horizontal scroll
                // offset, which is the normalized x times the width that can scroll.
                rect.x += (scroll.x * (scrollRect.content.rect.width - scrollRect.viewport.rect.width));
                // Vertical normalized 1 means top, so the offset is (1 - y) times the scrollable
                // height; subtracting the cell height moves the rect so it covers the span below
                // the cell's top edge.
                rect.y += ((1 - scroll.y) * (scrollRect.content.rect.height - scrollRect.viewport.rect.height) - m_cellSize.y);

                if (scrollRect.viewport.rect.Overlaps(rect))
                {
                    InstantiateItem(i);
                }
                else
                {
                    PoolItem(i);
                }
            }
        }

        private void InstantiateItem(int index)
        {
            // Cells that are already active are skipped, so repeated scroll ticks neither re-bind
            // a card nor add a duplicate key.
            if (m_instancedCells.ContainsKey(index))
            {
                return;
            }

            NpcItemView npcItemView = null;
            if (m_objectPool.Count > 0)
            {
                npcItemView = m_objectPool.Dequeue();
                npcItemView.gameObject.SetActive(true);
            }
            else
            {
                npcItemView = Instantiate(m_npcItemView, Vector3.zero, Quaternion.identity, scrollRect.content);
            }

            // Uses the unshifted rect, so the card sits at its fixed content-space position and
            // moves with the content.
            npcItemView.transform.localPosition = m_cellGridLayout[index].min;
            ((RectTransform)npcItemView.transform).sizeDelta = m_cellGridLayout[index].size;

            var smurfData = m_smurfsItemData[index];
            
            // Subscriptions are added on every activation and removed in PoolItem and
            // RemoveAllSmurfs, so each active card holds one subscription.
            npcItemView.PlaceClickedEvent += PlaceSmurfNpc;
            npcItemView.ChangeLocationEvent += HandleLocationClicked;

            var hasRequest = SmurfsRequestService.Instance.HasSmurfDecorRequest(smurfData.smurfId);
            // The badge flag is true only for the index SetupLayout picked.
            npcItemView.SetData(smurfData.smurfData, NpcType.SMURF, ViewModel.CollectionFSM, 0, smurfData.isStored, smurfData.isUnlocked, false, m_recentlyUnlockIndex == index, smurfData.isSeenByPlayer, hasRequest);
            m_instancedCells.Add(index, npcItemView);
        }

        private void PoolItem(int index)
        {
            // Indices that are not active are ignored, so pooling a hidden cell twice is harmless.
            if (!m_instancedCells.ContainsKey(index))
            {
                return;
            }

            var obj = m_instancedCells[index];
            obj.gameObject.SetActive(false);
            obj.PlaceClickedEvent -= PlaceSmurfNpc;
            obj.ChangeLocationEvent -= HandleLocationClicked;
            m_instancedCells.Remove(index);
            m_objectPool.Enqueue(obj);
        }

        private List<SmurfsPaneViewModel.SmurfsItemData> GetSortedSmurfsList(List<SmurfsPaneViewModel.SmurfsItemData> unsortedList)
        {
            // Sorts a copy, so the order of the view model's list stays unchanged.
            var sortedList = new List<SmurfsPaneViewModel.SmurfsItemData>(unsortedList);
            sortedList.Sort(new SmurfsSorter());

            return sortedList;
        }

        private void PlaceSmurfNpc(Vector3 position, string npcId)
        {
            ViewModel.PlaceSmurf(position, npcId);
        }

        private void ActiveScrollView()
        {
            if (scrollRect != null) scrollRect.vertical = true;
        }
        
        private void DeactivateScrollView()
        {
            if (scrollRect != null) scrollRect.vertical = false;
        }

       
        private void HandleLocationClicked(string locationId)
        {
            // Records the location id in the saved seen-locations list, then notifies listeners;
            // nothing here writes the save.
            SmurfsSaveService.Instance.playerData.locationsSeenInventory.AddDistinct(locationId);
            if (LocationClickedEvent != null)
                LocationClickedEvent();
        }
        
        protected override void RefreshView()
        {
            // Scrolling stays locked until the layout is rebuilt and any centering finishes.
            DeactivateScrollView();
            SetupLayout();
            // Called directly because onValueChanged does not fire unless the scroll position
            // changes.
            UpdateItems(scrollRect.normalizedPosition);
            if (m_recentlyUnlockIndex != -1)
                StartCoroutine(StartCenterItem());
            else
                ActiveScrollView();
        }

        private IEnumerator StartCenterItem()
        {
            // Clears the view model's id so a later SetupLayout does not pick this smurf again.
            ViewModel.ClearRecent();
            var initScroll = Vector2.zero;
            // Target position is one plus the cell's negative top offset (plus a third of the
            // viewport height) over the scrollable height. With content 1000, viewport 400 and
            // cell y -480 this gives 1 + (-346.7 / 600) ≈ 0.42, which puts the cell a third of the
            // way down the view.
            initScroll.y = 1f + (m_cellGridLayout[m_recentlyUnlockIndex].y + scrollRect.viewport.rect.height / 3f) / (scrollRect.content.rect.height - scrollRect.viewport.rect.height);
            // Jumps to the top first, so the tween always scrolls down to the card.
            scrollRect.verticalNormalizedPosition = 1;
            yield return new WaitForSeconds(0.5f);
            // The tween changes the scroll position, which fires onValueChanged; UpdateItems then
            // activates the target card before it is looked up.
            scrollRect.DOVerticalNormalizedPos(Mathf.Clamp(initScroll.y, 0f, 1f), 0.25f);
            yield return new WaitForSeconds(0.35f);
            m_instancedCells[m_recentlyUnlockIndex].ShowUnlockSequence();
            m_recentlyUnlockIndex = -1;
            yield return new WaitForSeconds(0.8f);
            ActiveScrollView();
        }

        protected override void RefreshProperty(string key)
        {
            // Any property change rebuilds the whole pane.
            RefreshView();
        }

        private class SmurfsSorter : IComparer<SmurfsPaneViewModel.SmurfsItemData>
        {
            public int Compare(SmurfsPaneViewModel.SmurfsItemData x, SmurfsPaneViewModel.SmurfsItemData y)
            {
                // Null entries sort last, unlocked items come before locked ones, and ties are
                // ordered by localized name with culture-sensitive string.Compare.
                if (x == null && y == null)
                    return 0;
                if (x != null && y == null)
                    return -1;
                if (x == null)
                    return 1;

                var xHasRequest = x.isUnlocked;
                var yHasRequest = y.isUnlocked;
                if (xHasRequest != yHasRequest)
                    return xHasRequest ? -1 : 1;

                var nameX = Localization.GetText(x.smurfData.nameLocalizationId);
                var nameY = Localization.GetText(y.smurfData.nameLocalizationId);
                return string.Compare(nameX, nameY);
            }
        }
    }
}
