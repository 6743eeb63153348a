// Stand-in for the Unity engine's 2D physics queries: casts computed for real over the active CircleCollider2D and
// BoxCollider2D shapes on the layers asked for. Geometry only: no body moves, no force acts. Not the engine: a plain
// host that lets the game's code run headless.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        [SerializeField] Vector2 m_Offset;

        internal Vector2 WorldCenter { get { return transform.TransformPoint(m_Offset); } }

        /// <summary>Distance along the unit direction d at which a circle of radius r from o first touches this shape; -1 for none.</summary>
        internal virtual float Sweep(Vector2 o, Vector2 d, float r, out Vector2 point, out Vector2 normal)
        {
            point = normal = Vector2.zero;
            return -1f;
        }

        /// <summary>Entry time of a ray from o along the unit d into the circle (c, R), 0 if it starts inside, or -1.</summary>
        internal static float RayCircle(Vector2 o, Vector2 d, Vector2 c, float R)
        {
            Vector2 m = o - c;
            float b = Vector2.Dot(m, d), cc = m.sqrMagnitude - R * R;
            if (cc > 0f && b > 0f) return -1f;
            float disc = b * b - cc;
            if (disc < 0f) return -1f;
            return Math.Max(0f, -b - (float)Math.Sqrt(disc));
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        [SerializeField] float m_Radius = 0.5f;

        internal float WorldRadius { get { var s = transform.lossyScale; return m_Radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); } }

        internal override float Sweep(Vector2 o, Vector2 d, float r, out Vector2 point, out Vector2 normal)
        {
            Vector2 c = WorldCenter;
            float R = WorldRadius;
            float t = RayCircle(o, d, c, R + r);
            point = normal = Vector2.zero;
            if (t < 0f) return -1f;
            Vector2 at = o + d * t;
            normal = (at - c).sqrMagnitude > 0f ? (at - c).normalized : -d;
            point = c + normal * R;
            return t;
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        [SerializeField] Vector2 m_Size = Vector2.one;
        public Vector2 size { get { return m_Size; } set { m_Size = value; } }

        /// <summary>Sweeps in the box's own frame against the box grown by r (its sides pushed out, its corners rounded).</summary>
        internal override float Sweep(Vector2 o, Vector2 d, float r, out Vector2 point, out Vector2 normal)
        {
            point = normal = Vector2.zero;
            var s = transform.lossyScale;
            Vector2 h = new Vector2(m_Size.x * Math.Abs(s.x), m_Size.y * Math.Abs(s.y)) * 0.5f;
            Quaternion rot = Quaternion.Euler(0f, 0f, transform.eulerAngles.z), inv = Quaternion.Inverse(rot);
            Vector2 c = WorldCenter;
            Vector2 lo = inv * (Vector3)(o - c), ld = inv * (Vector3)d;
            float best = -1f;
            Vector2 bestNormal = Vector2.zero;
            Consider(Slab(lo, ld, new Vector2(h.x + r, h.y), out var n1), n1, ref best, ref bestNormal);
            Consider(Slab(lo, ld, new Vector2(h.x, h.y + r), out var n2), n2, ref best, ref bestNormal);
            if (r > 0f)
                foreach (var corner in new[] { new Vector2(h.x, h.y), new Vector2(-h.x, h.y), new Vector2(h.x, -h.y), new Vector2(-h.x, -h.y) })
                {
                    float t = RayCircle(lo, ld, corner, r);
                    if (t >= 0f) Consider(t, (lo + ld * t - corner).normalized, ref best, ref bestNormal);
                }
            if (best < 0f) return -1f;
            if (bestNormal == Vector2.zero) bestNormal = -ld;
            Vector2 hit = lo + ld * best - bestNormal * r;
            hit = new Vector2(Mathf.Clamp(hit.x, -h.x, h.x), Mathf.Clamp(hit.y, -h.y, h.y));
            normal = rot * (Vector3)bestNormal;
            point = c + (Vector2)(rot * (Vector3)hit);
            return best;
        }

        static void Consider(float t, Vector2 n, ref float best, ref Vector2 bestNormal)
        {
            if (t < 0f || (best >= 0f && t >= best)) return;
            best = t;
            bestNormal = n;
        }

        /// <summary>Entry time of a ray into an axis-aligned box of half-size e at the origin (0 if it starts inside), or -1.</summary>
        static float Slab(Vector2 o, Vector2 d, Vector2 e, out Vector2 n)
        {
            float tmin = 0f, tmax = float.PositiveInfinity;
            n = Vector2.zero;
            for (int i = 0; i < 2; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (Math.Abs(o[i]) > e[i]) return -1f;
                    continue;
                }
                float t1 = (-e[i] - o[i]) / d[i], t2 = (e[i] - o[i]) / d[i];
                float sign = -1f;
                if (t1 > t2) { var tmp = t1; t1 = t2; t2 = tmp; sign = 1f; }
                if (t1 > tmin)
                {
                    tmin = t1;
                    n = Vector2.zero;
                    n[i] = sign;
                }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return -1f;
            }
            return tmin;
        }
    }

    public sealed class Rigidbody2D : Component
    {
        public bool isKinematic { get; set; }
        public float gravityScale { get; set; } = 1f;
        public Vector2 velocity { get; set; }

        /// <summary>Nothing moves here; the push is kept as a velocity change for unit mass.</summary>
        public void AddForce(Vector2 force) { velocity += force * Time.fixedDeltaTime; }
        public void AddTorque(float torque) { }
    }

    public struct RaycastHit2D
    {
        public Vector2 centroid { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public Collider2D collider { get; set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }

        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        const int DefaultRaycastLayers = ~(1 << 2);

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        /// <summary>Every active collider on the mask that a circle sweeping from origin along direction touches, nearest first.</summary>
        internal static List<RaycastHit2D> Cast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            var hits = new List<RaycastHit2D>();
            Vector2 d = direction.normalized;
            foreach (var go in GameObject.s_all.ToArray())
            {
                if (!go || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (var c in go.m_components)
                {
                    if (!(c is Collider2D col) || !col || !col.enabled) continue;
                    float t = col.Sweep(origin, d, radius, out var point, out var normal);
                    if (t < 0f || t > distance) continue;
                    hits.Add(new RaycastHit2D
                    {
                        centroid = origin + d * t, point = point, normal = normal, distance = t,
                        collider = col,
                    });
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results,
            float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = Cast(origin, radius, direction, distance, layerMask);
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }
    }
}
