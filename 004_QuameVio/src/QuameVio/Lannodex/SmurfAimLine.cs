/*
 * Draws the aim line for the Smurf board and, outside the launcher's basic mode, an impact preview
 * at the cell where the shot is predicted to land. SetWorldSpacePoints shortens the end of the
 * path by one bubble diameter before passing it to the base class. When the end point has moved
 * and the path has two or three points, it resolves a grid cell on the SmurfBoard and asks the
 * impact aimline registered for m_activeImpactAimline to draw there. Update copies the colours and
 * gradients for the current bubble colour mask into the SmurfLine every frame. m_lastPoint and
 * m_hasLastPoint record the last drawn preview, so the preview is redrawn or cleared only when
 * something changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class SmurfAimLine : AimLine
    {
        /// <summary>
        /// Beam renderer driven by Update; when it is null, drawing falls back to the base class.
        /// </summary>
        [SerializeField] private SmurfLine m_smurfLine;
        /// <summary>
        /// Serialized pairing of a bubble colour mask with a gradient; arrays of these become
        /// dictionaries keyed by the mask's integer value.
        /// </summary>
        [Serializable] public class GradientColorUnityColorPair
        {
            [BitMaskAttribute(typeof (BubbleColorMask))] public BubbleColorMask m_colorMask;
            public Gradient m_unitygradientColor;

            public GradientColorUnityColorPair(BubbleColorMask colorMask, Gradient color)
            {
                m_colorMask = colorMask;
                m_unitygradientColor = color;
            }
        }

        /// <summary>
        /// Gradients along the beam, looked up by the current colour mask in Update.
        /// </summary>
        [SerializeField] private GradientColorUnityColorPair[] m_gradientcolorPairsArray;
        [SerializeField] private BubbleLauncher m_bubbleLauncher;

        /// <summary>
        /// ClearImpacts uses this only when no impact aimline is registered for the active index.
        /// </summary>
        [SerializeField] private BaseImpactAimline m_defaultImpactAimLine;

        [SerializeField]
        private List<ImpactAimlineStructs> m_impactAimlineData;

        /// <summary>
        /// Filled in Awake from m_impactAimlineData and keyed by BubbleTypeIndex; a duplicate index
        /// makes Add throw.
        /// </summary>
        private Dictionary<int, BaseImpactAimline> m_impactAimlines = new Dictionary<int, BaseImpactAimline>();

        /// <summary>
        /// Key into m_impactAimlines, set by SetImpactAimLineBubbleIndex; it starts at 0.
        /// </summary>
        private int m_activeImpactAimline;

        [Serializable]
        public struct ImpactAimlineStructs
        {
            public int BubbleTypeIndex;
            public BaseImpactAimline ImpactAimLine;
        }

        /// <summary>
        /// Sentinel that ClearImpacts restores; any real end point that differs from it triggers a
        /// preview redraw.
        /// </summary>
        private Vector2 m_lastPoint = new Vector2(-9999, -9999);

        /// <summary>
        /// True once a preview has been drawn, so Clear removes impacts only when there is
        /// something to remove.
        /// </summary>
        private bool m_hasLastPoint;

        private SmurfBoard m_smurfBoard;

        /// <summary>
        /// Built on first access and then cached, so later edits to m_gradientcolorPairsArray are
        /// not seen; two entries with the same mask make Add throw.
        /// </summary>
        protected Dictionary<int, GradientColorUnityColorPair> gradientcolorPairsDict
        {
            get
            {
                if (m_gradientcolorPairsDict == null)
                {
                    m_gradientcolorPairsDict = new Dictionary<int, GradientColorUnityColorPair>();
                    foreach (var pair in m_gradientcolorPairsArray)
                        m_gradientcolorPairsDict.Add((int) pair.m_colorMask, pair);
                }
                return m_gradientcolorPairsDict;
            }
        }

        private Dictionary<int, GradientColorUnityColorPair> m_gradientcolorPairsDict;

        /// <summary>
        /// Gradients for the end of the beam, resolved the same way as m_gradientcolorPairsArray.
        /// </summary>
        [SerializeField] private GradientColorUnityColorPair[] m_endgradientcolorPairsArray;


        protected Dictionary<int, GradientColorUnityColorPair> endgradientcolorPairsDict
        {
            get
            {
                if (m_endgradientcolorPairsDict == null)
                {
                    m_endgradientcolorPairsDict = new Dictionary<int, GradientColorUnityColorPair>();
                    foreach (var pair in m_endgradientcolorPairsArray)
                        m_endgradientcolorPairsDict.Add((int) pair.m_colorMask, pair);
                }
                return m_endgradientcolorPairsDict;
            }
        }

        private Dictionary<int, GradientColorUnityColorPair> m_endgradientcolorPairsDict;

        private bool m_isDisabled;

        /// <summary>
        /// Setting it writes 1 or 0 to the beam material's _Disable float when that material
        /// exists; disabling also removes any drawn impact preview.
        /// </summary>
        public override bool isDisabled
        {
            get { return m_isDisabled; }
            set
            {
                if (m_smurfLine != null && m_smurfLine.SharedBeamMaterial != null)
                {
                    m_smurfLine.SharedBeamMaterial.SetFloat("_Disable", value ? 1 : 0);
                }
                m_isDisabled = value;
                if (m_isDisabled)
                {
                    ClearImpacts();
                }
            }
        }
        
        protected override void Awake()
        {
            base.Awake();
            m_impactAimlines.Clear();
            if (m_impactAimlineData != null && m_impactAimlineData.Count > 0)
            {
                for (var i = 0; i < m_impactAimlineData.Count; i++)
                {
                    m_impactAimlines.Add(m_impactAimlineData[i].BubbleTypeIndex, m_impactAimlineData[i].ImpactAimLine);
                }
            }
        }

        protected override void Update()
        {
            // Without a SmurfLine the base class draws the line, and none of the gradient lookups
            // below run.
            if (m_smurfLine == null)
            {
                base.Update();
                return;
            }
            if (!Camera.main) return;
            // All three dictionaries are indexed by currentBubbleColorMask, so every mask in use
            // needs an entry in colorPairsDict and in both gradient arrays, or the indexer throws.
            ColorUnityColorPair c = colorPairsDict[(int) currentBubbleColorMask];
            m_smurfLine.color = c.m_unityColor;
            GradientColorUnityColorPair gc = gradientcolorPairsDict[(int) currentBubbleColorMask];
            m_smurfLine.gradientColor = gc.m_unitygradientColor;
            GradientColorUnityColorPair ge = endgradientcolorPairsDict[(int) currentBubbleColorMask];
            m_smurfLine.endGradientColor = ge.m_unitygradientColor;
            m_smurfLine.points = points;
        }

        public override void SetWorldSpacePoints(Vector2[] points)
        {
            // Basic mode uses the path unchanged and draws no impact preview.
            if (m_bubbleLauncher.aimLineMode == BubbleLauncher.AimLineMode.basic)
            {
                base.SetWorldSpacePoints(points);
                return;
            }
            // Example: with last points (0,0) and (0,10) and cellRadius 0.5, the direction is
            // (0,1), so the last point becomes (0,10) - (0,1)*1 = (0,9), one bubble diameter short
            // of the end.
            if (points.Length >= 2)
            {
                var newPoints = new List<Vector2>();
                for (var i = 0; i < points.Length - 1; i++)
                {
                    newPoints.Add(new Vector2(points[i].x, points[i].y));
                }
                var lastSegment = (points[points.Length - 1] - points[points.Length - 2]);
                lastSegment.Normalize();
                var extraSegment = points[points.Length - 1] - lastSegment * m_bubbleLauncher.board.cellRadius * 2;
                newPoints.Add(extraSegment);
                base.SetWorldSpacePoints(newPoints.ToArray());
                // Draws the shortened path in red in the scene view only; it does not appear in
                // the game view.
                for (var i = 1; i < newPoints.Count; i++)
                {
                    UnityEngine.Debug.DrawLine(newPoints[i - 1], newPoints[i], Color.red);
                }
            }
            else
            {
                base.SetWorldSpacePoints(points);
            }

            // Redraws the preview only when either coordinate differs from the last drawn point,
            // which limits the redraw to once per real change.
            if (points[points.Length - 1].x != m_lastPoint.x || points[points.Length - 1].y != m_lastPoint.y)
            {
                // Only paths of two or three points get a preview; any other length clears it.
                if (points.Length >= 2 && points.Length < 4)
                {
                    m_hasLastPoint = true;
                    // Stores the unshortened end point, which is the value the change check above
                    // compares against.
                    m_lastPoint = new Vector2(points[points.Length - 1].x, points[points.Length - 1].y);
                    
                    var lastSegment = points[points.Length - 1] - points[points.Length - 2];
                    lastSegment.Normalize();
                    // The preview point is pulled back by one radius instead of two, so in the
                    // example above it lands at (0,9.5).
                    var lastPoint = points[points.Length - 1] - lastSegment * m_bubbleLauncher.board.cellRadius;
                    
                    // The board cast is cached once it succeeds. If it fails, the preview is
                    // cleared, which also restores the m_lastPoint sentinel so the next call tries
                    // again.
                    if (m_smurfBoard == null)
                    {
                        m_smurfBoard = m_bubbleLauncher.board as SmurfBoard;
                        if (m_smurfBoard == null)
                        {
                            ClearImpacts();
                            LogIt.Error(this, "Unable to get smurf board.");
                            return;
                        }
                    }

                    VectorHex gridPosition;
                    // When a colour-clear booster is aimed at a bubble, the target cell is that
                    // bubble's own cell rather than an empty one.
                    if (m_bubbleLauncher.bubbleQueue.activeBubble is ColorClearBoosterBubble &&
                        bubbleBeingHit != null)
                    {
                        lastPoint = bubbleBeingHit.gameObject.transform.position;
                        gridPosition = m_smurfBoard.GetIndexFromWorldPoint(lastPoint);
                    }
                    else
                    {
                        // Otherwise, searches for an empty cell at or beside the point and treats
                        // bubble types in m_ignoredBubbleTypes as free.
                        var found =
                            m_smurfBoard.GetNearestAvailableIndexFromWorldPoint(lastPoint, m_ignoredBubbleTypes,
                                out gridPosition);
                        
                        var currentGridPosition = m_smurfBoard.GetIndexFromWorldPoint(lastPoint);
                        // A FoamBubble among the cells at the raw index overrides the search
                        // result; if there are several, the last one in the list wins.
                        var listOfCell = m_smurfBoard.GetCells(currentGridPosition);
                        if (listOfCell != null)
                        {
                            for (var i = 0; i < listOfCell.Count; i++)
                            {
                                var cell = listOfCell[i];
                                if (cell is FoamBubble)
                                {
                                    gridPosition = cell.Position;
                                    found = true;
                                }
                            }
                        }
                        // When no free cell is found, falls back to the raw index under the point.
                        if (!found)
                        {
                            gridPosition = m_smurfBoard.GetIndexFromWorldPoint(lastPoint);
                        }
                    }

                    // Drawing happens only through a registered impact aimline; unlike
                    // ClearImpacts, there is no fallback to the default aimline here.
                    if (m_impactAimlines != null && m_impactAimlines.ContainsKey(m_activeImpactAimline))
                    {
                        m_impactAimlines[m_activeImpactAimline].
                            DrawImpactAimline(m_bubbleLauncher, points, lastPoint, gridPosition);
                    }
                } else {
                    ClearImpacts();
                }
            }
        }

        /// <summary>
        /// Clears with the old index before switching, so the previous aimline's preview is
        /// removed. This also resets m_lastPoint, so the next path redraws even if it is unchanged.
        /// </summary>
        public void SetImpactAimLineBubbleIndex(int bubbleIndex)
        {
            ClearImpacts();
            m_activeImpactAimline = bubbleIndex;
        }

        /// <summary>
        /// Bubble type values passed to the nearest-cell search as cells that may be taken.
        /// </summary>
        private readonly List<int> m_ignoredBubbleTypes = new List<int>{91};

        public override void Clear()
        {
            base.Clear();
            if (m_hasLastPoint)
            {
                ClearImpacts();
            }
        }

        /// <summary>
        /// Resets the change-tracking state, then clears through the active impact aimline or, when
        /// none is registered, through the default one.
        /// </summary>
        private void ClearImpacts()
        {
            m_hasLastPoint = false;
            m_lastPoint = new Vector2(-9999, -9999);
            if (m_impactAimlines != null && m_impactAimlines.ContainsKey(m_activeImpactAimline))
            {
                m_impactAimlines[m_activeImpactAimline].ClearImpactAimline(m_bubbleLauncher);
            }
            else
            {
                m_defaultImpactAimLine.ClearImpactAimline(m_bubbleLauncher);
            }
        }
    }
}
