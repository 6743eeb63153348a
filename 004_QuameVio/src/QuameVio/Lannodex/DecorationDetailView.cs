/*
 * Runs a Unity panel that shows one decoration's localized name, price and loaded graphic, with
 * buy and cancel buttons. SetData stores the item data and the list item view, then RefreshView
 * activates the panel and starts a coroutine that fills the texts, clears the placement slot and
 * requests the graphic under it. A buy click compares the player's berry balance with the price.
 * If it is enough, berries are deducted, the item view is updated, BuyButtonAction is raised and
 * the panel hides; otherwise ShowNotEnoughCurrencyAction gets the button's position. Button
 * listeners exist only while the panel is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Frameworks.Localization;
namespace QuameVio.Lannodex
{
		public class DecorationDetailView : MonoBehaviour
		{
				public event Action CancelEvent;

				[SerializeField]
				private Transform m_npcPlacement;
				[SerializeField]
				private Text m_npcName;
				[SerializeField]
				private Text m_npcPrice;
				[SerializeField]
				private Button m_buyButton;
				[SerializeField] 
				private Button m_cancelButton;

				private CollectionNpcGraphicLoader m_loader;
				private CollectNpcGraphicController m_npcGraphicController;

				public int NpcPrice {
						get;
						private set;
				}

				public DecorationData NpcData {
						get;
						private set;
				}

				private NpcItemView m_npcItemView;

				private DecorationsPaneView.DecorationItemData m_decorationItemData;

				public event Action<DecorationsPaneView.DecorationItemData, NpcItemView> BuyButtonAction;
				public event Action CancelButtonAction;
				public event Action<Vector3> ShowNotEnoughCurrencyAction;

				private void Start()
				{
						// Hides the panel the first time it starts, so it stays invisible until
						// RefreshView activates it.
						gameObject.SetActive (false);
				}

				private void OnEnable()
				{
						// Adding here and removing in OnDisable keeps exactly one listener per
						// button across repeated show and hide cycles.
						if (m_buyButton)
								m_buyButton.onClick.AddListener (HandleBuyButtonClick);

						if (m_cancelButton)
								m_cancelButton.onClick.AddListener(HandleCancelButtonClick);
				}

				private void OnDisable()
				{
						if (m_buyButton)
								m_buyButton.onClick.RemoveListener (HandleBuyButtonClick);

						if (m_cancelButton)
								m_cancelButton.onClick.RemoveListener(HandleCancelButtonClick);
				}

				private void HandleCancelButtonClick()
				{
						// One cancel raises two events in order: CancelButtonAction before hiding,
						// then CancelEvent after the panel is disabled.
						CancelButtonClick();

						HideView ();

						if (CancelEvent != null)
								CancelEvent();
				}

				private void HandleBuyButtonClick()
				{
						// Affordability is checked at click time, so balance changes made while
						// the panel is open are counted.
						if (CanUserPurchase ()) {
								BuyButtonClick ();

								HideView ();
						} else {
								// The panel stays open when funds are short.
								ShowNotEnoughCurrency(m_buyButton.transform.position);
						}
				}

				public void HideView()
				{
						DestroyExistingDecoration ();
						gameObject.SetActive (false);
				}

				private void DestroyExistingDecoration()
				{
						// Only the first child of the placement is destroyed; any further children
						// remain.
						if (m_npcPlacement.childCount > 0) {
								var decorationGameObject = m_npcPlacement.GetChild (0);

								if (decorationGameObject != null)
									Destroy (decorationGameObject.gameObject);
						}
				}

				public void ForcePriceForFTUE(string forcedValue)
				{
						// The coroutine sets the price text before StartCoroutine returns, so
						// calling this after SetData keeps the forced text.
						m_npcPrice.text = forcedValue;
				}

				private IEnumerator SetDisplayRoutine()
				{
						if (m_npcName)
								m_npcName.text = Localization.GetText (NpcData.nameLocalizationId, null);

						if (m_npcPrice)
								m_npcPrice.text = Localization.ConvertInt (NpcPrice);
						
						// Clearing first leaves only the newly requested graphic, which the loader
						// parents under m_npcPlacement.
						DestroyExistingDecoration ();

						CollectionNpcGraphicLoader.Instance.GetGraphicInstance (NpcData.id, HandleNpcLoadedCallback, m_npcPlacement);

						// All display work above runs synchronously inside StartCoroutine, before
						// this first yield.
						yield return null;
				}

				private void HandleNpcLoadedCallback (CollectNpcGraphicController obj)
				{
				}

				public void RefreshView()
				{
						gameObject.SetActive (true);

						StartCoroutine(SetDisplayRoutine());
				}

				public void SetData(DecorationsPaneView.DecorationItemData decorationItemData, NpcItemView npcItemView)
				{
						NpcPrice = decorationItemData.npcItemPrice;
						NpcData = decorationItemData.decorationData;

						m_npcItemView = npcItemView;

						m_decorationItemData = decorationItemData;
				
						RefreshView ();
				}

				public void CancelButtonClick()
				{
						if (CancelButtonAction != null)
								CancelButtonAction();
				}

				public bool CanUserPurchase()
				{
						bool canPurchase = false;

						// With a balance of 100, a price of 100 can be bought but a price of 101
						// cannot.
						var balance = SmurfsSaveService.Instance.playerData.GetUnadjustedSmurfBerries();

						if (balance >= NpcPrice)
						{
								canPurchase = true;
						}

						return canPurchase;
				}

				public void BuyButtonClick()
				{
						// Berries are deducted with the decoration-purchase reason and the
						// decoration id before the item view and listeners are updated.
						SmurfInventory.RemoveBerries (NpcPrice, BerryEffector.DECORPURCHASE, NpcData.id);

						m_npcItemView.ShowPlaceButton ();

						m_npcItemView.IncrementQuanity ();

						// Listeners receive the same item data and item view that were passed to
						// SetData.
						if (BuyButtonAction != null)
								BuyButtonAction(m_decorationItemData, m_npcItemView);
				}

				public void ShowNotEnoughCurrency(Vector3 position)
				{
						if (ShowNotEnoughCurrencyAction != null)
								ShowNotEnoughCurrencyAction (position);
				}
		}
}
