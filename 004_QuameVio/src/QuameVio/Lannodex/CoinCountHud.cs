/*
 * Shows the player's coin count through a UITextInteger and relays the shop button's clicks as
 * ShopButtonClickAction. Init seeds the count and adds the button listener, and OnDestroy removes
 * that listener. HandleNewCoinCount updates the amount, resetting the initial value first when
 * isAnimating is false. PlayCoinCollectAnim fires the collect trigger and the "Bounce" trigger on
 * their two animators.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    [RequireComponent(typeof( UITextInteger ))]
    public class CoinCountHud : MonoBehaviour
    {
        [SerializeField]
        UITextInteger m_countText;
        [SerializeField]
        Button m_shopButton;
        [SerializeField]
        Animator m_collectAnim;
        [SerializeField]
        Animator m_coinCountBounceAnimator;
        [SerializeField]
        string m_collectAnimName = "Hit";
        [SerializeField]
        Transform coinIconTransform;
    
        public SmurfInventory inventory;

        public event Action ShopButtonClickAction;
    
        /// <summary>
        /// Init has no guard, so calling it more than once adds the click listener again.
        /// </summary>
        public void Init( int initialAmount )
        {
            m_countText.amount = initialAmount;
            m_countText.SetInitialValue( initialAmount );

            Bind ();
        }

        public void PlayCoinCollectAnim()
        {
            m_collectAnim.SetTrigger (m_collectAnimName);
            m_coinCountBounceAnimator.SetTrigger("Bounce");
        }

        void Bind()
        {
            if (m_shopButton)
            {
                m_shopButton.onClick.AddListener (HandleCoinShopButtonClicked);
            }
        }

        void Unbind()
        {
            if (m_shopButton)
            {
                m_shopButton.onClick.RemoveListener (HandleCoinShopButtonClicked);
            }
        }

        void OnDestroy()
        {
            Unbind ();
        }
    
        void HandleCoinShopButtonClicked()
        {
            // The event is null when nothing has subscribed, so the check stops a null invocation.
            if (ShopButtonClickAction != null)
            {
                ShopButtonClickAction ();
            }
        }

        public void HandleNewCoinCount( int newCount )
        {
            m_countText.amount = newCount;
        }

        public void HandleNewCoinCount( int newCount, bool isAnimating)
        {
            // With isAnimating true only amount changes, so the old value stays as the starting
            // point. With false the initial value is set to newCount first, so both match.
            if(isAnimating)
            {
                m_countText.amount = newCount;
            }
            else
            {
                m_countText.SetInitialValue(newCount);
                m_countText.amount = newCount;
            }

        }

        public Transform GetIconTransform()
        {
            return coinIconTransform;
        }
    }
}
