/*
 * A store entry that shows a price, raises OnClicked when its buy button is pressed, and runs
 * DOTween intro and outro animations on itself. SetData fills the price labels from the store
 * item. It uses a store product price when an SKU is set and a coin amount otherwise, with an
 * optional crossed-out comparison price. EvaluateBundleContentType turns the item's contents into
 * flags, and the HasContentOfType checks read those flags, so it must run before them.
 */
using DG.Tweening;
using QuameVio.Frameworks.Localization;
using QuameVio.Purchasing;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

public class CoinStoreButton : MonoBehaviour
{
    public event System.Action<CoinStoreButton> OnClicked;

    /// <summary>
    /// Values are powers of two, so one field can record several kinds at once. Unknown is zero and
    /// never matches in HasContentOfType.
    /// </summary>
    public enum BundleContentType { Unknown = 0, Coins = 1, Berries = 2, Boosters = 4, Hearts = 8, Smurf = 16, Decor = 32 }

    [SerializeField] protected IconDatabase m_iconDatabase;
    [SerializeField] protected SmurfThumbnailIconDatabase m_thumbnailDatabase;

    [SerializeField] protected string m_defaultSKU;
    [SerializeField] protected Button m_buyButton;
    [SerializeField] protected Text m_localizedPriceText;
    [SerializeField] protected GameObject m_slashedPriceContainer;
    [SerializeField] protected Text m_slashedPriceText;

    [Header("Animation")]
    [SerializeField] protected RectTransform m_rootTransform;
    /// <summary>
    /// Rest position for m_rootTransform: the intro move starts one rect height above it and ends
    /// on it, and ResetAnimationProperties restores it.
    /// </summary>
    [SerializeField] protected Vector2 m_rootTransformOriginalPosition;
    [SerializeField] protected CanvasGroup m_canvasGroup;

    /// <summary>
    /// Stays Unknown (zero) until EvaluateBundleContentType runs, so until then every single-type
    /// HasContentOfType query returns false.
    /// </summary>
    protected BundleContentType m_bundleContentType;
    protected StoreItemData m_storeItemData;
    protected string m_defaultSlashedSKU;
    private CoinStorePopupV2 m_owner;

    public CoinStorePopupV2 owner { set { m_owner = value; } get { return m_owner; } }
    public virtual IconDatabase iconDatabase { get { return m_iconDatabase; } }
    public virtual SmurfThumbnailIconDatabase thumbnailDatabase { get { return m_thumbnailDatabase; } }
    public virtual StoreItemData storeItemData { get { return m_storeItemData; } }

    public virtual string SKU
    {
        get { return m_defaultSKU; }

        set
        {
            // Empty values are logged but still stored; SetData then shows the item's coin value
            // instead of a store price.
            if (string.IsNullOrEmpty(value))
            {
                LogIt.Error(this, "Setting SKU to null or empty value!");
            }
            m_defaultSKU = value;
        }
    }


    public virtual string SlashedSKU
    {
        get { return m_defaultSlashedSKU; }

        set
        {
            if (string.IsNullOrEmpty(value))
            {
                LogIt.Error(this, "Setting SlashedSKU to null or empty value!");
            }
            m_defaultSlashedSKU = value;
        }
    }

    public virtual void OnEnable()
    {
        // Paired with the removal in OnDisable, so toggling the object does not stack duplicate
        // click handlers.
        m_buyButton.onClick.AddListener(HandleButtonClick);
    }

    public virtual void OnDisable()
    {
        m_buyButton.onClick.RemoveListener(HandleButtonClick);
    }

    /// <summary>
    /// Stores the item and, when it is not null, writes the price labels. A null item is stored but
    /// leaves the labels untouched.
    /// </summary>
    public virtual void SetData(StoreItemData storeItemData)
    {
        m_storeItemData = storeItemData;

        if (m_storeItemData != null)
        {
            if (m_localizedPriceText != null)
            {
                if (!string.IsNullOrEmpty(SKU))
                    m_localizedPriceText.text = PurchaseService.Instance.GetProductPrice(SKU);
                else
                    m_localizedPriceText.text = Localization.ConvertInt(m_storeItemData.coinValue);
            }

            if (m_slashedPriceContainer != null)
                m_slashedPriceContainer.gameObject.SetActive(false);

            if (m_slashedPriceContainer != null && m_slashedPriceText != null)
            {
                // A slashed SKU takes priority: its store price is shown in the crossed-out label,
                // and any coin sale value is then ignored.
                if (!string.IsNullOrEmpty(SlashedSKU))
                {
                    m_slashedPriceText.text = PurchaseService.Instance.GetProductPrice(SlashedSKU);
                    m_slashedPriceContainer.gameObject.SetActive(true);
                }
                else if (m_storeItemData.saleCoinValue > 0)
                {
                    m_localizedPriceText.text = Localization.ConvertInt(m_storeItemData.saleCoinValue);
                    m_slashedPriceText.text = Localization.ConvertInt(m_storeItemData.coinValue);
                    m_slashedPriceContainer.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Reapplies the stored item through the virtual SetData, then sets visibility. The entry is
    /// forced on, or hidden when HasOwnedMivilin is true for the player's unlockedNPCs list. With
    /// no stored item, the active state is left unchanged.
    /// </summary>
    public virtual void ValidateData(bool forceActive = false)
    {
        SetData(m_storeItemData);

        if (m_storeItemData != null)
        {
            if (forceActive)
            {
                gameObject.SetActive(true);
            }
            else
            {
                bool ownsSmurf = m_storeItemData.HasOwnedMivilin(SmurfsSaveService.Instance.playerData.unlockedNPCs);
                gameObject.SetActive(!ownsSmurf);
            }
        }
    }

    public void EvaluateBundleContentType()
    {
        EvaluateBundleContentType(m_storeItemData);
    }

    protected void EvaluateBundleContentType(StoreItemData storeItemData)
    {
        m_bundleContentType = BundleContentType.Unknown;

        if (storeItemData.coinValue > 0)
        {
            m_bundleContentType |= BundleContentType.Coins;
        }
        if (storeItemData.smurfberryValue > 0)
        {
            m_bundleContentType |= BundleContentType.Berries;
        }
        // Any booster entry sets Boosters, so a bundle flagged Hearts is always flagged Boosters
        // too.
        if (storeItemData.boosterQuantityData.Count > 0)
        {
            m_bundleContentType |= BundleContentType.Boosters;
        }
        if (storeItemData.boosterQuantityData.ContainsKey(BoosterType.UnlimitedHearts) || storeItemData.boosterQuantityData.ContainsKey(BoosterType.ExtraHearts))
        {
            m_bundleContentType |= BundleContentType.Hearts;
        }
        if (storeItemData.smurfIdList != null && storeItemData.smurfIdList.Count > 0)
        {
            m_bundleContentType |= BundleContentType.Smurf;
        }
        if (storeItemData.decorationIdList != null && storeItemData.decorationIdList.Count > 0)
        {
            m_bundleContentType |= BundleContentType.Decor;
        }
    }

    public bool HasContentOfType(BundleContentType type)
    {
        return (m_bundleContentType & type) != 0;
    }

    /// <summary>
    /// All-of check that stops at the first missing flag, so (Coins, Boosters) is false for a
    /// coins-only bundle. An empty argument list returns true.
    /// </summary>
    public bool HasContentOfType(params BundleContentType[] types)
    {
        for (int i = 0; i < types.Length; ++i)
        {
            if (!HasContentOfType(types[i]))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Any-of check that stops at the first flag present; an empty argument list returns false.
    /// </summary>
    public bool HasAnyContentOfType(params BundleContentType[] types)
    {
        for (int i = 0; i < types.Length; ++i)
        {
            if (HasContentOfType(types[i]))
                return true;
        }
        return false;
    }

    public virtual void HandleButtonClick()
    {
        if (OnClicked != null)
        {
            OnClicked(this);
        }
    }

    #region Animation

    /// <summary>
    /// Restores the position, alpha and scale that the intro and outro animations change.
    /// </summary>
    public void ResetAnimationProperties()
    {
        if (m_rootTransform != null)
        {
            m_rootTransform.anchoredPosition = m_rootTransformOriginalPosition;
        }

        if (m_canvasGroup != null)
        {
            m_canvasGroup.alpha = 1f;
        }

        transform.localScale = Vector3.one;
    }

    public virtual void StartIntroScaleAnimation(float delay, float duration, AnimationCurve ease)
    {
        // Scale is set to zero immediately, so the button stays invisible through the delay before
        // growing to full size.
        transform.localScale = Vector3.zero;
        transform.DOScale(1f, duration).SetEase(ease).SetDelay(delay);
    }

    public void StartIntroMoveAnimation(float delay, float duration, AnimationCurve ease)
    {
        if (m_rootTransform != null)
        {
            Vector2 startPos = m_rootTransformOriginalPosition;
            // Starts one rect height above the rest position; for example, a rest y of 0 with a
            // height of 200 starts at y 200.
            startPos.y += m_rootTransform.rect.height;

            m_rootTransform.anchoredPosition = startPos;
            // On completion, FinishIntroMoveAnimation writes the rest position back as
            // anchoredPosition.
            m_rootTransform.DOLocalMove(m_rootTransformOriginalPosition, duration).SetEase(ease).SetDelay(delay).OnComplete(FinishIntroMoveAnimation);
        }
    }

    void FinishIntroMoveAnimation()
    {
        if (m_rootTransform != null)
        {
            m_rootTransform.anchoredPosition = m_rootTransformOriginalPosition;
        }
    }

    public void StartIntroFadeAnimation(float delay, float duration, AnimationCurve ease)
    {
        if (m_canvasGroup != null)
        {
            m_canvasGroup.alpha = 0f;
            m_canvasGroup.DOFade(1f, duration).SetEase(ease).SetDelay(delay);
        }
    }

    public void StartOutroMoveAnimation(float delay, float duration, AnimationCurve ease)
    {
        if (m_rootTransform != null)
        {
            // Starts from the current position, not the stored rest position, and moves one rect
            // height down on local Y only.
            Vector2 endPos = m_rootTransform.anchoredPosition;
            endPos.y -= m_rootTransform.rect.height;
            m_rootTransform.DOLocalMoveY(endPos.y, duration).SetEase(ease).SetDelay(delay);
        }
    }

    public virtual void StartOutroScaleAnimation(float delay, float duration, AnimationCurve ease)
    {
        transform.localScale = Vector3.one;
        transform.DOScale(0f, duration).SetEase(ease).SetDelay(delay);
    }

    public void StartOutroFadeAnimation(float delay, float duration, AnimationCurve ease)
    {
        if (m_canvasGroup != null)
        {
            m_canvasGroup.alpha = 1f;
            m_canvasGroup.DOFade(0f, duration).SetEase(ease).SetDelay(delay);
        }
    }

    #endregion
}
