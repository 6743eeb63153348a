/*
 * Keeps one spawned NPC view for each NPC view model the placemat view model lists, and gives each
 * view a depth and a sprite sorting order from its position. Each refresh runs in a fixed order.
 * Views whose view model is no longer listed are destroyed first, then views are created for new
 * view models, then every remaining view is re-sorted. The dictionary from view model to view is
 * the shared state that all three steps read and change. Property-change keys either rerun this
 * cycle or are only reported.
 */
using System.Collections.Generic;
using System.Linq;
using QuameVio.Windowing;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// View which displays a grid based world which NPC's can be placed on.
    /// </summary>
    public class PlacematView : BaseView<IPlacematViewModel>
    {
        /// <summary>
        /// Also given to each spawned NPC view, so this field is the source of both this view's
        /// ViewModel and the NPC views' placematViewModel.
        /// </summary>
        [SerializeField] private PlacematViewModel m_placematViewModel;
        [SerializeField] private PlacematNpcView m_placematNpcViewPrefab;
        [SerializeField] private Transform m_npcsParent;

        // Parts the free-position PlacematPresenter drives.
        [SerializeField] private PinchToZoom m_pinchToZoom;
        [SerializeField] private UnityEngine.EventSystems.StandaloneInputModule m_inputModule;
        [SerializeField] private UnityEngine.UI.ScrollRect m_scrollRect;
        [SerializeField] private Animator m_missionGiverScrim;
        [SerializeField] private PlacematNpc m_placematNpcPrefab;

        /// <summary>
        /// Read-only access to the serialized parts, so other code can drive them without changing
        /// the assignments.
        /// </summary>
        public PinchToZoom PinchToZoom => m_pinchToZoom;
        public UnityEngine.EventSystems.StandaloneInputModule inputModule => m_inputModule;
        public UnityEngine.UI.ScrollRect scrollRect => m_scrollRect;
        public Animator missionGiverScrim => m_missionGiverScrim;
        public PlacematNpc placematNpcPrefab => m_placematNpcPrefab;
        public Transform npcsParent => m_npcsParent;

        /// <summary>
        /// Reused buffer for sorting views, cleared at the start of each reorder.
        /// </summary>
        private readonly List<PlacematNpcView> m_workingListForReorderingTransforms = new List<PlacematNpcView>();
        /// <summary>
        /// Reused set that holds view models found stale during one removal pass.
        /// </summary>
        private HashSet<IPlacematNpcViewModel> m_oldNpcViewModelsToRemove = new HashSet<IPlacematNpcViewModel>();

        /// <summary>
        /// Tracks one view per view model; AddNewNpcsViews skips keys already here, so a view model
        /// never gets a second view.
        /// </summary>
        private readonly Dictionary<IPlacematNpcViewModel, PlacematNpcView> m_placematNpcViews = new Dictionary<IPlacematNpcViewModel, PlacematNpcView>();

        private void Start()
        {
            if (m_placematViewModel == null)
            {
                this.Error("PlacematView expected a PlacematViewModel to be assigned in the Inspector.");
            }

            // Runs even when the field is unassigned, so the view's ViewModel is then null and the
            // add step creates nothing.
            ViewModel = m_placematViewModel;
        }

        protected override void RefreshView()
        {
            RefreshNpcs();
        }

        private void RefreshNpcs()
        {
            // Removing before reordering keeps destroyed views out of the sort.
            RemoveOldNpcViews();
            AddNewNpcsViews();
            ReorderNpcTransform();
        }

        private void ReorderNpcTransform()
        {
            if (m_workingListForReorderingTransforms == null)
            {
                this.Error("null m_workingListForReorderingTransforms");
                return;
            }

            if (m_placematNpcViews == null)
            {
                return;
            }

            m_workingListForReorderingTransforms.Clear();
            m_workingListForReorderingTransforms.AddRange(m_placematNpcViews.Values);
            m_workingListForReorderingTransforms.Sort(NpcViewTransformComparer);

            // Walks backwards so RemoveAt only shifts entries that have already been visited.
            for (int i = m_workingListForReorderingTransforms.Count - 1; i >= 0; i--)
            {
                var npcView = m_workingListForReorderingTransforms[i];

                if (npcView == null || !npcView.gameObject.activeInHierarchy)
                {
                    this.Error("m_workingListForReorderingTransforms[" + i + "] had a null PlacematNpcView or gameObject is not active.");
                    m_workingListForReorderingTransforms.RemoveAt(i);
                    continue;
                }

                // This will make sure the Z is proportional to the Y.
                var newLocalPosition = npcView.transform.localPosition;
                // Depth follows height on the grid; for example, a local y of 250 gives a z of
                // 0.5.
                newLocalPosition.z = newLocalPosition.y / 500f;
                npcView.transform.localPosition = newLocalPosition;

                // Sort the sprite accordingly.
                int x = npcView.ViewModel.TilePosition.x;
                // Inverts the tile row so rows with a lower y get a higher order. On a 10 by 8
                // grid, tile (3,2) gives z = 6 and an order of 10*6+3 = 63, while tile (3,7) gives
                // 13.
                int z = ViewModel.GridSize.y - npcView.ViewModel.TilePosition.y;
                int index = (ViewModel.GridSize.x * z) + x;

                npcView.SetSortingOrder(index);
            }
        }

        /// <summary>
        /// Orders views by local y, then by local x, both ascending; a null view sorts before a
        /// non-null one.
        /// </summary>
        private int NpcViewTransformComparer(PlacematNpcView left, PlacematNpcView right)
        {
            if (left == null || right == null)
            {
                if (left == null && right == null)
                {
                    return 0;
                }

                if (left == null)
                {
                    return -1;
                }

                return 1;
            }

            if (left.transform.localPosition.y < right.transform.localPosition.y)
            {
                return -1;
            }

            if (left.transform.localPosition.y > right.transform.localPosition.y)
            {
                return 1;
            }

            if (left.transform.localPosition.x < right.transform.localPosition.x)
            {
                return -1;
            }

            if (left.transform.localPosition.x > right.transform.localPosition.x)
            {
                return 1;
            }

            return 0;
        }

        private void AddNewNpcsViews()
        {
            if (ViewModel == null)
            {
                return;
            }

            // Without a prefab nothing can be created, so the add step stops here, while the
            // missing parent below is only warned about.
            if (m_placematNpcViewPrefab == null)
            {
                this.Error("null m_placematNpcViewPrefab. This probably needs to be assigned in the Inspector.");
                return;
            }

            if (m_npcsParent == null)
            {
                this.Warn("null m_npcsParent. This probably should be assigned in the Inspector.");
            }


            foreach (var npcViewModel in ViewModel.NpcViewModels)
            {
                if (npcViewModel == null)
                {
                    this.Error("Unexpected null npcViewModel");
                    continue;
                }

                // View models that already have a view are left as they are; only unseen ones get
                // a new instance.
                if (m_placematNpcViews.ContainsKey(npcViewModel))
                {
                    continue;
                }

                // If m_npcsParent is null, Unity's Instantiate places the new object at the scene
                // root.
                var newNpcView = Instantiate(m_placematNpcViewPrefab, m_npcsParent);
                newNpcView.ViewModel = npcViewModel;
                newNpcView.placematViewModel = m_placematViewModel;
                // Marks the NPC view model as placed as soon as its view exists.
                newNpcView.ViewModel.AddedToPlacemat = true;

                m_placematNpcViews[npcViewModel] = newNpcView;
            }
        }

        private void RemoveOldNpcViews()
        {
            if (m_oldNpcViewModelsToRemove == null)
            {
                m_oldNpcViewModelsToRemove = new HashSet<IPlacematNpcViewModel>();
            }

            m_oldNpcViewModelsToRemove.Clear();

            foreach (var oldNpcViewModel in m_placematNpcViews.Keys)
            {
                // With no view model, every tracked view counts as stale and is removed.
                bool isOldNpcViewModel = ViewModel == null || !ViewModel.NpcViewModels.Contains(oldNpcViewModel);

                if (isOldNpcViewModel)
                {
                    m_oldNpcViewModelsToRemove.Add(oldNpcViewModel);
                }
            }

            // Keys are collected first and removed afterwards, because changing a Dictionary while
            // its Keys are being enumerated throws an InvalidOperationException.
            foreach (var npcViewModel in m_oldNpcViewModelsToRemove)
            {
                PlacematNpcView npcView;

                if (m_placematNpcViews.TryGetValue(npcViewModel, out npcView))
                {
                    // An inactive view is not destroyed here but is still dropped from tracking
                    // below.
                    if (npcView == null || !npcView.gameObject.activeInHierarchy)
                    {
                        this.Error("RemoveOldNpcViews received a null or destroyed npcView.");
                    }
                    else
                    {
                        Destroy(npcView.gameObject);
                    }
                }

                // Runs whether or not the view was destroyed, so the entry is always dropped and
                // the next add step can create a fresh view for the same view model.
                m_placematNpcViews.Remove(npcViewModel);
            }
        }

        protected override void RefreshProperty(string key)
        {
            switch (key)
            {
                // nameof gives the plain member name, so the keys matched here are "NpcViewModels"
                // and "Model".
                case nameof(ViewModel.NpcViewModels):
                    RefreshNpcs();
                    break;

                case nameof(ViewModel.Model):
                    RefreshView();
                    break;

                // This key is written out as text and is handled by a call that changes nothing on
                // the view.
                case "LocationId":
                    this.Garth("PlacematView does nothing with LocationId.");
                    break;

                default:
                    // Any key not listed above is reported as unknown and changes nothing on the
                    // view.
                    this.Error("Unknown key " + key);
                    break;
            }
        }
    }
}
