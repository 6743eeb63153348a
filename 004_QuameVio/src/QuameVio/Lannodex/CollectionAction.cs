/*
 * Abstract base for the Collection PlayMaker actions, giving them protected properties for shared
 * scene services. In Awake it looks up a CollectionFsmReferences component on the FSM's owner and
 * keeps it. Most properties forward to that component, while saveService and minimapEventManager
 * read singletons directly. As a result, most services depend on the owner GameObject carrying
 * that component, but save data and the minimap manager do not.
 */
using UnityEngine;
using QuameVio.Popups;
using QuameVio.Analytics;
using QuameVio.Lannodex;
using QuameVio.ExampleProject;
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;
using QuameVio.MinimapEvent;

namespace QuameVio.Lannodex
{
    // Base class that defines convenience getters
    // to access common components
    public abstract class CollectionAction : FsmStateAction
    {
        #region Private variables

        /// <summary>
        /// Filled in Awake from the owner GameObject. Every forwarding property dereferences it, so
        /// reading one throws a NullReferenceException if the owner has no CollectionFsmReferences
        /// or Awake has not run.
        /// </summary>
        private CollectionFsmReferences m_fsmReferences;
        #endregion // Private variables

        #region Convenience getters
        protected MissionService missionService
        {
            get
            {
                // The references component returns the MissionService singleton here, so this only
                // reaches a singleton by way of the component.
                return m_fsmReferences.missionService;
            }
        }
        protected IPopupService popupService
        {
            get
            {
                // Resolved by the references component to the NewPopupService singleton, exposed
                // only through its interface.
                return m_fsmReferences.popupService;
            }
        }
        protected CollectionHudManager hud
        {
            get
            {
                return m_fsmReferences.hud;
            }
        }
        protected SmurfsSaveService saveService
        {
            get
            {
                // Reads the singleton directly, so it works even without the references component,
                // unlike the forwarding properties.
                return SmurfsSaveService.Instance;
            }
        }
        protected MinimapEventManager minimapEventManager
        {
            get
            {
                // Also a direct singleton read; it has no counterpart on CollectionFsmReferences.
                return MinimapEventManager.Instance;
            }
        }
        protected CinematicDatabase cinematicDatabase
        {
            get
            {
                return m_fsmReferences.cinematicDatabase;
            }
        }
        protected SmurfDatabase smurfDatabase
        {
            get
            {
                return m_fsmReferences.smurfDatabase;
            }
        }
        protected CollectionController collectionController
        {
            get
            {
                return m_fsmReferences.collectionController;
            }
        }
        protected HeartService heartService
        {
            get
            {
                return m_fsmReferences.heartService;
            }
        }
        protected BoosterDatabase boosterDatabase
        {
            get
            {
                return m_fsmReferences.boosterDatabase;
            }
        }
        protected IconDatabase IconDatabase
        {
            get
            {
                return m_fsmReferences.IconDatabase;
            }
        }

        protected CollectionViewModel CollectionViewModel
        {
            get
            {
                return m_fsmReferences.CollectionViewModel;
            }
        }

        protected PlacematPresenter placematPresenter
        {
            get
            {
                return m_fsmReferences.placematPresenter;
            }
        }

        protected PlacematViewModel PlacematViewModel
        {
            get
            {
                // The references component exposes this view model under the name PlacematGrid.
                return m_fsmReferences.PlacematGrid;
            }
        }

        protected CollectSmurfBerries CollectSmurfberryButton
        {
            get
            {
                // The references component exposes this under the name
                // CollectSmurfBerryButtonObject.
                return m_fsmReferences.CollectSmurfBerryButtonObject;
            }
        }

        protected CoinShopFtueManager CoinShopFtueManager
        {
            get
            {
                return m_fsmReferences.CoinShopFtueManager;
            }
        }

        protected RewardedAdFreeCoins RewardedAdFreeCoins
        {
            get
            {
                // The references component exposes this under the name
                // RewardedAdFreeCoinsButtonObject.
                return m_fsmReferences.RewardedAdFreeCoinsButtonObject;
            }
        }
          protected CollectionPanesController PanesController
        {
            get
            {
                return m_fsmReferences.PanesController;
            }
        }
        #endregion // Convenience getters

        #region Playmaker Callbacks
        public override void Awake()
        {
            base.Awake();

            // The lookup runs only while the reference is still null and an owner is set; later
            // Awake calls keep the reference they already have.
            if (m_fsmReferences == null && Owner != null)
            {
                m_fsmReferences = Owner.GetComponent<CollectionFsmReferences>();
            }
        }

        #endregion // Playmaker Callbacks

    }
}
