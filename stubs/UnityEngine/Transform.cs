// Stand-in for the Unity engine (Transform, RectTransform): parent and children, sibling order, local and world
// position, rotation and scale composed through the parents. Not the engine: a plain host that lets the game's
// code run headless.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        Vector3 m_localPosition;
        Quaternion m_localRotation = Quaternion.identity;
        Vector3 m_localScale = Vector3.one;

        internal Transform() { }

        internal IEnumerable<Transform> Children { get { return m_children; } }

        public bool hasChanged { get; set; }

        // ---- hierarchy ----

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                var t = this;
                while (t.m_parent != null) t = t.m_parent;
                return t;
            }
        }

        public int childCount { get { return m_children.Count; } }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_parent) return;
            for (var a = p; a != null; a = a.m_parent) if (a == this) return;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            bool wasActive = gameObject != null && gameObject.activeInHierarchy;
            m_parent?.m_children.Remove(this);
            m_parent = p;
            p?.m_children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = p != null ? p.lossyScale : Vector3.one;
                m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            hasChanged = true;
            if (gameObject != null && !gameObject.m_building && wasActive != gameObject.activeInHierarchy)
                gameObject.RefreshActivation();
        }

        static float Div(float a, float b) { return b == 0f ? a : a / b; }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_children.Count) throw new UnityException("Transform child out of bounds");
            return m_children[index];
        }

        public void SetSiblingIndex(int index)
        {
            // With no parent the order is left as it is in this stub, unlike the engine, which
            // also orders root transforms within the scene.
            if (m_parent == null) return;
            var list = m_parent.m_children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.m_children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }

        internal void MoveTo(Transform other)
        {
            other.m_localRotation = m_localRotation;
            other.m_localScale = m_localScale;
            other.m_parent = m_parent;
            other.LocalPositionValue = LocalPositionValue;
            if (m_parent != null) m_parent.m_children[m_parent.m_children.IndexOf(this)] = other;
            other.m_children.AddRange(m_children);
            foreach (var c in m_children) c.m_parent = other;
            m_children.Clear();
            m_parent = null;
        }

        internal void CopyLocalTo(Transform other)
        {
            other.m_localPosition = m_localPosition;
            other.m_localRotation = m_localRotation;
            other.m_localScale = m_localScale;
        }

        // ---- local space ----

        /// <summary>Where the local position is kept; a RectTransform keeps it as its anchored position.</summary>
        internal virtual Vector3 LocalPositionValue
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Vector3 localPosition
        {
            get { return LocalPositionValue; }
            set { LocalPositionValue = value; hasChanged = true; }
        }

        public Quaternion localRotation
        {
            get { return m_localRotation; }
            set { m_localRotation = value; hasChanged = true; }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; hasChanged = true; }
        }

        // ---- world space ----

        public Vector3 position
        {
            get { return m_parent == null ? localPosition : m_parent.TransformPoint(localPosition); }
            set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
        }

        /// <summary>The inverse of the local-to-world matrix, built from the inverse rotation and scale.</summary>
        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                var m = new Matrix4x4 { m33 = 1f };
                Vector3 o = InverseTransformPoint(Vector3.zero), x = InverseTransformVector(Vector3.right),
                    y = InverseTransformVector(Vector3.up), z = InverseTransformVector(Vector3.forward);
                m.m00 = x.x; m.m10 = x.y; m.m20 = x.z;
                m.m01 = y.x; m.m11 = y.y; m.m21 = y.z;
                m.m02 = z.x; m.m12 = z.y; m.m22 = z.z;
                m.m03 = o.x; m.m13 = o.y; m.m23 = o.z;
                return m;
            }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            // Built from rotation and lossy scale, so under a rotated parent with non-uniform
            // scale this differs from the engine, which applies the full parent matrices, skew
            // included.
            return position + rotation * Vector3.Scale(lossyScale, p);
        }

        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale;
            var v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        }

        public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }

        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

        public Vector3 InverseTransformVector(Vector3 v)
        {
            var s = lossyScale;
            var r = Quaternion.Inverse(rotation) * v;
            return new Vector3(Div(r.x, s.x), Div(r.y, s.y), Div(r.z, s.z));
        }

        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        }

        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }

        public void Translate(Vector3 translation, Transform relativeTo)
        {
            position += relativeTo != null ? relativeTo.TransformDirection(translation) : translation;
        }

        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRotation * q;
            else rotation = q * rotation;
        }

        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }

        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) localRotation = localRotation * q;
            else rotation = q * rotation;
        }

    }
}
