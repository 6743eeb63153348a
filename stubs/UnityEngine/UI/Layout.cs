// Stand-in for the Unity engine's UnityEngine.UI layout components (layout groups, ContentSizeFitter): they hold the
// settings the code sets and reads; no layout pass runs. Not the engine: a plain host that lets the game's code run
// headless.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutGroup { }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();

        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup { }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour { }
}
