/*
 * Applies a sorting layer name and order to this object's Renderer or, when applyToHierarchy is
 * set, to each Renderer returned by GetComponentsInChildren. It applies in Awake, whenever either
 * property is set, and in every LateUpdate while executeOnUpdate is true, so changes other code
 * makes to those renderers are overwritten each frame.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class SortingLayer : MonoBehaviour
{
    
    [FormerlySerializedAs("sortingLayerName")]
    [SerializeField]
    private string m_sortingLayerName;

    [FormerlySerializedAs("sortingOrder")]
    [SerializeField]
    private int m_sortingOrder;

    public string sortingLayerName
    {
        get
        {
            return m_sortingLayerName;
        }
        set
        {
            // The setter applies at once, so changes made at runtime show without waiting for
            // LateUpdate.
            m_sortingLayerName = value;
            Apply();
        }
    }

    public int sortingOrder
    {
        get
        {
            return m_sortingOrder;
        }
        set
        {
            m_sortingOrder = value;
            Apply();
        }
    }

    public bool applyToHierarchy = false;
    public bool executeOnUpdate = false;

    void Awake()
    {
        Apply();
    }

    void LateUpdate()
    {
        if (!executeOnUpdate)
        {
            return;
        }

        Apply();
    }

    void Apply()
    {
        if (!applyToHierarchy)
        {
            Renderer renderer = GetComponent<Renderer>();
            if (renderer)
            {
                // A null or empty name leaves the renderer's current layer as it is, while the
                // order is written in every case.
                if (!string.IsNullOrEmpty(sortingLayerName))
                {
                    renderer.sortingLayerName = sortingLayerName;
                }

                renderer.sortingOrder = sortingOrder;
            }
        }
        else
        {
            // GetComponentsInChildren includes this object's own Renderer and those of active
            // descendants; inactive ones are skipped.
            Renderer[] childRenderers = GetComponentsInChildren<Renderer>();
            foreach (Renderer renderer in childRenderers)
            {
                if (!string.IsNullOrEmpty(sortingLayerName))
                {
                    renderer.sortingLayerName = sortingLayerName;
                }

                renderer.sortingOrder = sortingOrder;
            }
        }
    }
}
