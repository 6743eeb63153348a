/*
 * MonoBehaviour that sits on the collection FSM's GameObject and holds inspector-assigned scene
 * references, which CollectionAction subclasses read through their base class. Most getters return
 * serialized fields, while missionService, popupService and saveService return singleton
 * instances. At Start it logs an error for each missing reference in a fixed set of nine, without
 * stopping execution or disabling anything. Fields outside that set are not checked, among them
 * the view model, panes controller, coin shop FTUE manager and placemat presenter.
 */
using UnityEngine;
using QuameVio.Popups;
using QuameVio.Lannodex;
using QuameVio.ExampleProject;
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;
using QuameVio.Analytics;
using QuameVio.MinimapEvent;

namespace QuameVio.Lannodex
{
    // Holds the scene references used by collection actions
    public class CollectionFsmReferences : MonoBehaviour
    {
        #region Private variables
        /// <summary>
        /// Assigned in the inspector and checked by CheckForNulls at Start.
        /// </summary>
        [SerializeField]
        private CollectionHudManager m_hud;
        [SerializeField]
        private CinematicDatabase m_cinematicDatabase;
        [SerializeField]
        private SmurfDatabase m_smurfDatabase;
        [SerializeField]
        private CollectionController m_collectionController;
        [SerializeField]
        private HeartService m_heartService;
        [SerializeField]
        private BoosterDatabase m_boosterDatabase;
        /// <summary>
        /// Exposed as IconDatabase and included in the Start check.
        /// </summary>
        [SerializeField]
        private IconDatabase _mIconDatabase;

        /// <summary>
        /// Exposed as CollectionViewModel. It is not in the Start check, so a missing assignment
        /// shows up only when an action uses it.
        /// </summary>
        [SerializeField]
        private CollectionViewModel m_collectionViewModel;

        [SerializeField]
        private CollectionPanesController m_collectionPanesController;

        /// <summary>
        /// Exposed as PlacematGrid; CollectionAction surfaces it as PlacematViewModel.
        /// </summary>
        [SerializeField]
        private PlacematViewModel m_placematGrid;

        /// <summary>
        /// Exposed as IamLocationSaleButtonObject; CollectionAction has no getter for it.
        /// </summary>
        [SerializeField]
        private IamLocationSaleButton m_iamLocationSaleButtonObject;

        [SerializeField]
        private CollectSmurfBerries m_collectSmurfBerryButtonObject;

        /// <summary>
        /// Read by CheckIfNewPlayerAction and CoinShopFTUEAction through CollectionAction, and not
        /// included in the Start check.
        /// </summary>
        [SerializeField]
        private CoinShopFtueManager m_coinShopFtueManager;

        /// <summary>
        /// Surfaced to actions as RewardedAdFreeCoins.
        /// </summary>
        [SerializeField]
        private RewardedAdFreeCoins m_rewardAdFreeCoinButtonObject;

        [SerializeField]
        private PlacematPresenter m_placematPresenter;

        #endregion // Private variables

        #region Convenience getters
        public MissionService missionService
        {
            get
            {
                // Not backed by a serialized field, so this always returns the singleton.
                return MissionService.Instance;
            }
        }
        public Popups.IPopupService popupService
        {
            get
            {
                // Returns the NewPopupService singleton typed as the interface, so callers depend
                // only on IPopupService.
                return Popups.NewPopupService.Instance;
            }
        }
        public CollectionHudManager hud
        {
            get
            {
                return m_hud;
            }
        }
        public SmurfsSaveService saveService
        {
            get
            {
                // Duplicates the base class's singleton read; it exists here mainly so that
                // CheckForNulls can test it.
                return SmurfsSaveService.Instance;
            }
        }
        public CinematicDatabase cinematicDatabase
        {
            get
            {
                return m_cinematicDatabase;
            }
        }
        public SmurfDatabase smurfDatabase
        {
            get
            {
                return m_smurfDatabase;
            }
        }
        public CollectionController collectionController
        {
            get
            {
                return m_collectionController;
            }
        }
        public HeartService heartService
        {
            get
            {
                return m_heartService;
            }
        }
        public BoosterDatabase boosterDatabase
        {
            get
            {
                return m_boosterDatabase;
            }
        }
        public IconDatabase IconDatabase
        {
            get
            {
                return _mIconDatabase;
            }
        }

        public CollectionViewModel CollectionViewModel
        {
            get { return m_collectionViewModel; }
        }

        public CollectionPanesController PanesController
        {
            get { return m_collectionPanesController; }
        }

        public PlacematViewModel PlacematGrid { get { return m_placematGrid; } }

        public IamLocationSaleButton IamLocationSaleButtonObject { get { return m_iamLocationSaleButtonObject; } }

        public CollectSmurfBerries CollectSmurfBerryButtonObject { get { return m_collectSmurfBerryButtonObject; } }

        public CoinShopFtueManager CoinShopFtueManager {get { return m_coinShopFtueManager; }}

        public RewardedAdFreeCoins RewardedAdFreeCoinsButtonObject { get { return m_rewardAdFreeCoinButtonObject; } }

        public PlacematPresenter placematPresenter { get { return m_placematPresenter; } }

        #endregion // Convenience getters

        #region Unity Callbacks
        /// <summary>
        /// Validation runs in Start rather than Awake, after the Awake calls of objects present at
        /// scene load, so singletons created in Awake have had their chance to exist.
        /// </summary>
        private void Start()
        {
            CheckForNulls();
        }

        /// <summary>
        /// Each missing reference logs its own error and nothing is assigned, so a missing
        /// reference still fails later when an action reads it.
        /// </summary>
        private void CheckForNulls()
        {
            if (m_hud == null)
            {
                LogIt.Error(this, "null m_hud");
            }
            // saveService is a getter over the singleton, so this tests whether
            // SmurfsSaveService.Instance exists at Start.
            if (saveService == null)
            {
                LogIt.Error(this, "null SaveService");
            }
            if (m_cinematicDatabase == null)
            {
                LogIt.Error(this, "null m_cinematicDatabase");
            }
            if (m_smurfDatabase == null)
            {
                LogIt.Error(this, "null m_smurfDatabase");
            }
            if (m_collectionController == null)
            {
                LogIt.Error(this, "null m_collectionController");
            }
            if (m_heartService == null)
            {
                LogIt.Error(this, "null m_heartService");
            }
            if (m_boosterDatabase == null)
            {
                LogIt.Error(this, "null m_boosterDatabase");
            }
            if (_mIconDatabase == null)
            {
                LogIt.Error(this, "null _mIconDatabase");
            }
            if (m_placematGrid == null)
            {
                LogIt.Error(this, "null placematgrid");
            }
        }
        #endregion //Unity Callbacks

    }
}
