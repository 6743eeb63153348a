// Stand-in for the Unity engine's UnityEngine.UI graphics (Graphic, MaskableGraphic, Text, Image, RawImage,
// VertexHelper, mesh effects such as Outline, GraphicRaycaster): they hold the state the code sets and reads; nothing
// is drawn. Text best fit is estimated from the text's length and its rectangle. Not the engine: a plain host that
// lets the game's code run headless.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>The vertices of a graphic's mesh, which mesh effects read and rewrite; nothing builds a mesh here.</summary>
    public class VertexHelper : IDisposable
    {
        readonly List<UIVertex> m_vertices = new List<UIVertex>();

        public int currentVertCount { get { return m_vertices.Count; } }
        public void Clear() { m_vertices.Clear(); }
        public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = m_vertices[i]; }
        public void SetUIVertex(UIVertex vertex, int i) { m_vertices[i] = vertex; }
        public void Dispose() { }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public virtual Material material { get { return m_Material; } set { m_Material = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

        public virtual void SetMaterialDirty() { }
        public virtual void SetVerticesDirty() { }
        protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }

        /// <summary>Nothing is drawn, so a fade has nothing to change.</summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    /// <summary>The sizes the engine's text generator settled on; here the best-fit size is estimated.</summary>
    public class TextGenerator
    {
        public int fontSizeUsedForBestFit { get; internal set; }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";
        [SerializeField] int m_FontSize = 14;
        [SerializeField] bool m_BestFit;
        [SerializeField] int m_MinSize = 10;
        [SerializeField] int m_MaxSize = 40;
        readonly TextGenerator m_generator = new TextGenerator();

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public bool resizeTextForBestFit { get { return m_BestFit; } set { m_BestFit = value; } }

        /// <summary>With best fit on, the largest size in [min, max] at which the text, wrapped at glyphs half a size
        /// wide and lines one size high, fits the rectangle; else the set size.</summary>
        public TextGenerator cachedTextGenerator
        {
            get
            {
                int size = m_FontSize;
                if (m_BestFit)
                {
                    var r = rectTransform != null ? rectTransform.rect : new Rect(0f, 0f, 100f, 100f);
                    for (size = m_MaxSize; size > m_MinSize && !Fits(size, r); size--) { }
                }
                m_generator.fontSizeUsedForBestFit = size;
                return m_generator;
            }
        }

        bool Fits(int size, Rect r)
        {
            int perLine = Math.Max(1, (int)(r.width / (size * 0.5f)));
            int lines = 0;
            foreach (var line in m_Text.Split('\n')) lines += Math.Max(1, (line.Length + perLine - 1) / perLine);
            return lines * size <= r.height;
        }
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] bool m_PreserveAspect;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public bool preserveAspect { get { return m_PreserveAspect; } set { m_PreserveAspect = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        public abstract void ModifyMesh(VertexHelper vh);
    }

    public class Shadow : BaseMeshEffect
    {
        [SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

        public Color effectColor { get { return m_EffectColor; } set { m_EffectColor = value; } }

        public override void ModifyMesh(VertexHelper vh) { }
    }

    public class Outline : Shadow { }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster { }
}
