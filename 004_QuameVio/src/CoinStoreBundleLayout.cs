/*
 * Lays out the rows under this transform side by side every frame, in the editor as well, and sets
 * this rect's width to their scaled total. The spacing between rows shrinks as the number of
 * active grandchildren grows, so a crowded store packs its rows closer together.
 */
using QuameVio;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class CoinStoreBundleLayout : MonoBehaviour
{
    [SerializeField] private float m_spacing;
    [SerializeField] private float m_minSpacing;
    [SerializeField] private float m_maxSpacing;

    private Vector2 m_childPivot;
    private RectTransform m_rectTransform;

    void Awake()
    {
        m_childPivot = new Vector2(0f, 1f);
        m_rectTransform = transform as RectTransform;
    }

    void Update()
    {
        ResizeRect();
    }

    void ResizeRect()
    {
        int count = 0;
        for (int i = 0; i < transform.childCount; ++i)
        {
            var row = transform.GetChild(i);
            for (int j = 0; j < row.childCount; ++j)
            {
                if (row.GetChild(j).gameObject.activeSelf)
                    count++;
            }
        }
        // Mathf.Lerp clamps t to 0..1. Three or fewer active items use m_maxSpacing, and so does
        // zero, since 3/0 is infinity. Six items give the midpoint, and twelve give a quarter of
        // the way from m_minSpacing toward m_maxSpacing.
        float percent = 3f / count;
        m_spacing = Mathf.Lerp(m_minSpacing, m_maxSpacing, percent);

        float width = 0f;
        for (int i=0; i< transform.childCount; ++i)
        {
            var row = transform.GetChild(i) as RectTransform;

            if (row.gameObject.activeSelf)
            {
                if (i > 0)
                    width += m_spacing;

                // A row shrunk vertically gets its pivot raised above its top instead of the
                // top-left pivot. For example, a y scale of 0.8 gives a pivot y of 1.2.
                if (row.localScale.y < 1f)
                    row.pivot = new Vector2(0f, 1f + (1f - row.localScale.y));
                else
                    row.pivot = m_childPivot;

                row.anchoredPosition = new Vector2(width, 0f);
                width += row.rect.width * row.localScale.x;
            }
        }

        m_rectTransform.sizeDelta = new Vector2(width, m_rectTransform.sizeDelta.y);
    }
}
