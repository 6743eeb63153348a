/*
 * Runs a two-step coin shop tutorial. StartFTUE marks it shown, saves, and opens a popup. Closing
 * the popup reveals step two: a coin count HUD instantiated under m_coinCountParent, with m_arrow
 * reparented beside it. Pressing that HUD's shop button starts a CoinStoreFlowController.
 * Finishing or failing that flow calls FinishFTUE, which deactivates this object. OnDisable then
 * unsubscribes from and destroys the instantiated HUD.
 */
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class CoinShopFtueManager : MonoBehaviour
	{
		[SerializeField] private Transform m_stepTwoRoot = null;
		
		[SerializeField] private RectTransform m_arrow = null;
		
		[SerializeField]
		[Header("Coin Count Button")]
		private Transform m_coinCountParent = null;
		[SerializeField] private CoinCountHud m_coinCountPrefab = null;
		[SerializeField] private IconDatabase m_iconDatabase = null;

		[SerializeField] private CollectionPanesController m_collectionsPanesController = null;
		
		private CoinCountHud m_coinCountHud = null;
		private CoinStoreFlowController m_coinStoreFlowController = null;
		
		private ClosePopup m_confirmPopup = null;

		private bool m_isNewPlayer = false;
		public bool isNewPlayer
		{
			set
			{
				m_isNewPlayer = value;
			}
			get
			{
				return m_isNewPlayer;
			}
		}
		
		private bool m_flowComplete = false;
		public bool flowComplete
		{
			set
			{
				m_flowComplete = value;
			}
			get
			{
				return m_flowComplete;
			}
		}
		
		/// <summary>
		/// The shown flag is saved before any step runs, so the tutorial counts as shown even if
		/// the player leaves partway.
		/// </summary>
		public void StartFTUE()
		{
			flowComplete = false;
			
			SmurfsSaveService.Instance.playerData.coinShopFTUEPopupShown = true;
			SmurfsSaveService.Instance.Save();
			
			gameObject.SetActive(true);
			
			GoToStep1();
		}

		/// <summary>
		/// Deactivating the object triggers OnDisable, which removes the temporary coin HUD.
		/// </summary>
		public void FinishFTUE(bool shown = true)
		{
			flowComplete = true;
			SmurfsSaveService.Instance.playerData.coinShopFTUEPopupShown = shown;
			gameObject.SetActive(false);
		}
		
		private void OnDisable()
		{
			// Only step two creates the HUD, so it is null if the tutorial ends during step one.
			if ( m_coinCountHud != null )
			{
				m_coinCountHud.ShopButtonClickAction -= HandleCoinShopRequested;
				Destroy(m_coinCountHud.gameObject);
			}
		}

		public void GoToStep1()
		{
			m_stepTwoRoot.gameObject.SetActive(false);
			
			m_confirmPopup = NewPopupService.Instance.GetPopup<ClosePopup>( "FtueCoinShopPopup" );
			NewPopupService.Instance.OpenAndGoToFrontOfQueue(m_confirmPopup);
			// The handler is removed in HandleStep1Confirm so a reopened popup cannot advance the
			// tutorial twice.
			m_confirmPopup.CloseEvent += HandleStep1Confirm;
		}

		private void HandleStep1Confirm()
		{
			m_confirmPopup.CloseEvent -= HandleStep1Confirm;
			NewPopupService.Instance.ClosePopup( m_confirmPopup );
			m_confirmPopup = null;
			
			GoToStep2();
		}
		
		private void GoToStep2()
		{
			m_stepTwoRoot.gameObject.SetActive(true);
			
			if ( m_coinCountPrefab != null && m_coinCountParent != null )
			{
				m_coinCountHud = Instantiate(m_coinCountPrefab, m_coinCountParent, false);
				m_coinCountHud.Init(SmurfInventory.coinCount);
				m_coinCountHud.ShopButtonClickAction += HandleCoinShopRequested;
				
				RectTransform coinRect = m_coinCountHud.GetComponent<RectTransform>();
				Vector2 arrowNewAnchorPos = Vector2.zero;
				Vector2 coinAnchoredPos = coinRect.anchoredPosition;
				// The arrow sits to the left of the coin HUD by 0.7 of its width, with y left at
				// 0. Example: anchored x 100 and width 200 give arrow x −40.
				arrowNewAnchorPos.x = coinAnchoredPos.x - coinRect.sizeDelta.x * 0.7f;

				// Reparenting makes the arrow follow the coin HUD, and its anchoredPosition is
				// then read in the coin HUD's space.
				m_arrow.SetParent(coinRect,false);
				m_arrow.anchoredPosition = arrowNewAnchorPos;
			}
			else
			{
				LogIt.Warn( this, $"{nameof(m_coinCountPrefab)} and {nameof(m_coinCountParent)} cannot be null!" );
			}
		}
		
		private void HandleCoinShopRequested()
		{
			m_stepTwoRoot.gameObject.SetActive(false);
			
			m_coinStoreFlowController = new CoinStoreFlowController( m_collectionsPanesController );
			m_coinStoreFlowController.FinishEvent += HandleCoinShopFinished;
			m_coinStoreFlowController.FailEvent += HandleCoinShopFailed;
			// Normal is the view location passed to the store popup for this flow.
			m_coinStoreFlowController.StartFlow( m_iconDatabase, CoinStorePopupV2.ViewLocation.Normal );
		}
		
		private void HandleCoinShopFinished()
		{
			m_coinStoreFlowController.FinishEvent -= HandleCoinShopFinished;
			m_coinStoreFlowController.FailEvent -= HandleCoinShopFailed;
			
			FinishFTUE();
		}
		
		/// <summary>
		/// A failed store flow ends the tutorial the same way as a finished one, using FinishFTUE's
		/// default shown value of true.
		/// </summary>
		private void HandleCoinShopFailed()
		{
			m_coinStoreFlowController.FinishEvent -= HandleCoinShopFinished;
			m_coinStoreFlowController.FailEvent -= HandleCoinShopFailed;
			
			FinishFTUE();
		}
	}
}
