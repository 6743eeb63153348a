// Stand-in for the Unity engine's RectTransform: the layout values the code sets and reads, the anchored position
// and rectangle computed from them and the parent's rectangle. Not the engine: a plain host that lets the game's code
// run headless.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        internal RectTransform() { }

        [SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
        public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
        public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }

        [SerializeField] Vector2 m_AnchoredPosition;

        /// <summary>The pivot's place relative to the anchors' reference point on the parent's rect; the local position
        /// follows from it, so it stays when the parent's rect or the anchors change, as in the engine.</summary>
        public Vector2 anchoredPosition
        {
            get { return m_AnchoredPosition; }
            set { m_AnchoredPosition = value; hasChanged = true; }
        }

        public Vector3 anchoredPosition3D
        {
            get { return new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, localPosition.z); }
            set { m_AnchoredPosition = value; localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
        }

        internal override Vector3 LocalPositionValue
        {
            get { var p = m_AnchoredPosition + AnchorReference; return new Vector3(p.x, p.y, base.LocalPositionValue.z); }
            set
            {
                m_AnchoredPosition = (Vector2)value - AnchorReference;
                base.LocalPositionValue = new Vector3(0f, 0f, value.z);
            }
        }

        Rect ParentRect { get { return parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f); } }

        Vector2 AnchorReference
        {
            get
            {
                var r = ParentRect;
                var a = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
                return r.position + Vector2.Scale(r.size, a);
            }
        }

        /// <summary>The rectangle in local space: its size from sizeDelta and the anchors' stretch over the parent.</summary>
        public Rect rect
        {
            get
            {
                var size = sizeDelta + Vector2.Scale(anchorMax - anchorMin, ParentRect.size);
                return new Rect(-Vector2.Scale(pivot, size), size);
            }
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right, in world space.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }
    }
}
