/*
 * Shows each of two container objects only while at least one object in its own row array is
 * active itself, and hides it otherwise; nothing runs on its own, so Refresh must be called after
 * rows are toggled.
 */
using UnityEngine;

public class CoinStoreBoosterPanel : MonoBehaviour
{
    [SerializeField] private GameObject m_rootTop;
    [SerializeField] private GameObject[] m_rowTop;
    [SerializeField] private GameObject m_rootBottom;
    [SerializeField] private GameObject[] m_rowBottom;

    public void Refresh()
    {
        Evaluate(m_rootTop, m_rowTop);
        Evaluate(m_rootBottom, m_rowBottom);
    }

    private void Evaluate(GameObject root, GameObject[] children)
    {
        int count = 0;
        for (int i = 0; i < children.Length; ++i)
        {
            if (children[i] != null && children[i].activeSelf == true)
                count++;
        }

        if (root != null)
            root.SetActive(count > 0);
    }
}
