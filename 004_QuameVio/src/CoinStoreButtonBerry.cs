/*
 * Wraps two CoinStoreButton children, a small and a big variant, and shows one of them at a time;
 * SetBig picks which, and Awake picks the big one. Writes such as SetData and the SKU setters go
 * to both children. Reads such as SKU, storeItemData and the icon databases come from the active
 * child, so switching size keeps both showing the same item.
 */
using QuameVio.Lannodex;
using UnityEngine;

public class CoinStoreButtonBerry : CoinStoreButton
{
    [SerializeField] [Header("Berry")] private CoinStoreButton m_smallButton;
    [SerializeField] private CoinStoreButton m_bigButton;

    private CoinStoreButton m_activeButton;

    public CoinStoreButton activeButton { get { return m_activeButton; } }
    public override IconDatabase iconDatabase { get { return m_activeButton.iconDatabase; } }
    public override SmurfThumbnailIconDatabase thumbnailDatabase { get { return m_activeButton.thumbnailDatabase; } }
    public override StoreItemData storeItemData { get { return m_activeButton.storeItemData; } }

    public override string SKU
    {
        get { return m_activeButton.SKU; }

        set
        {
            m_smallButton.SKU = value;
            m_bigButton.SKU = value;
        }
    }

    public override string SlashedSKU
    {
        get { return m_activeButton.SlashedSKU; }

        set
        {
            m_smallButton.SlashedSKU = value;
            m_bigButton.SlashedSKU = value;
        }
    }

    /// <summary>
    /// Left empty so the wrapper registers no listener of its own; each child handles its clicks
    /// through its own OnEnable.
    /// </summary>
    public override void OnEnable()
    {

    }

    public override void OnDisable()
    {

    }

    /// <summary>
    /// The item goes to both children and is not stored on the wrapper; storeItemData reads it back
    /// from the active child.
    /// </summary>
    public override void SetData(StoreItemData storeItemData)
    {
        m_smallButton.SetData(storeItemData);
        m_bigButton.SetData(storeItemData);
    }

    /// <summary>
    /// Raises OnClicked on the active child, with the child as the argument, rather than on this
    /// wrapper.
    /// </summary>
    public override void HandleButtonClick()
    {
        m_activeButton.HandleButtonClick();
    }

    void Awake()
    {
        SetBig(true);
    }

    public void SetBig(bool val)
    {
        if (val == true)
        {
            m_smallButton.gameObject.SetActive(false);
            m_bigButton.gameObject.SetActive(true);
            m_activeButton = m_bigButton;
        }
        else
        {
            m_smallButton.gameObject.SetActive(true);
            m_bigButton.gameObject.SetActive(false);
            m_activeButton = m_smallButton;
        }
    }
}
