/*
 * Draws pooled overlay markers that preview where a shot lands and which cells it will affect.
 * DrawImpactAimline first clears the previous preview and then calls the subclass's
 * DoDrawImpactAimline. The subclass places markers through CreateBubbleOverlayObject, which
 * records each one in m_activeImpacts. ClearImpactAimline later runs the subclass hook and returns
 * every recorded marker to PoolManager. Subclasses decide the layout, while this base class owns
 * the markers' lifetime.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class BaseImpactAimline : MonoBehaviour
{
    /// <summary>
    /// Holds every marker created since the last clear; only ClearImpactAimline empties it.
    /// </summary>
    protected List<GameObject> m_activeImpacts = new List<GameObject>();

    public void DrawImpactAimline(QuameVio.BubbleShooter.BubbleLauncher bubbleLauncher, Vector2[] aimLinePoints,
        Vector2 impactWorldPoint, QuameVio.BubbleShooter.VectorHex impactBoardLocation)
    {
        // Clearing first stops markers from an earlier preview from piling up under the new one.
        ClearImpactAimline(bubbleLauncher);
        DoDrawImpactAimline(bubbleLauncher, aimLinePoints, impactWorldPoint, impactBoardLocation);
    }

    public void ClearImpactAimline(QuameVio.BubbleShooter.BubbleLauncher bubbleLauncher)
    {
        // The subclass hook runs before the pooled markers are handed back.
        DoClearImpactAimline(bubbleLauncher);

        if (m_activeImpacts.Count > 0)
        {
            for (int i = 0; i < m_activeImpacts.Count; i++)
            {
                QuameVio.BubbleShooter.PoolManager.PoolObject(m_activeImpacts[i]);
            }

            m_activeImpacts.Clear();
        }
    }

    protected abstract void DoDrawImpactAimline(QuameVio.BubbleShooter.BubbleLauncher bubbleLauncher, Vector2[] aimLinePoints,
        Vector2 impactWorldPoint, QuameVio.BubbleShooter.VectorHex impactBoardLocation);

    protected abstract void DoClearImpactAimline(QuameVio.BubbleShooter.BubbleLauncher bubbleLauncher);

    protected void CreateBubbleOverlayObject(QuameVio.BubbleShooter.BubbleArtPoolable sourcePrefab,
        QuameVio.BubbleShooter.VectorHex boardPosition, QuameVio.BubbleShooter.IBoard board)
    {
        GameObject instance = QuameVio.BubbleShooter.PoolManager.GetInstance(sourcePrefab.gameObject);
        instance.transform.position = board.GetWorldPosition(boardPosition);
        // Passing true keeps the world position just taken from the board while the marker moves
        // under this component.
        instance.transform.SetParent(transform, true);
        // Recording the instance is what lets ClearImpactAimline return it to the pool.
        m_activeImpacts.Add(instance);
    }
}
