// Stand-in for DOTween's shortcut extensions (DG.Tweening): tweens of transforms (move, scale, rotate, jump,
// shake, punch), of RectTransform anchors, and DOKill. Each reads its start value when the tween starts.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        internal static Tweener To(object target, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 end, bool snapping = false)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 s = get();
                return k => set(Snap(s + (end - s) * k, snapping));
            });
        }

        /// <summary>A tween that adds its change to the value each step, so several can move one object together.</summary>
        static Tweener By(Transform target, float duration, bool local, Vector3 by, bool snapping)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 done = Vector3.zero;
                return k =>
                {
                    Vector3 step = Snap(by * k, snapping) - done;
                    done += step;
                    if (local) target.localPosition += step; else target.position += step;
                };
            });
        }

        static Vector3 Snap(Vector3 v, bool snapping)
        {
            return snapping ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v;
        }

        /// <summary>A random offset up to strength that changes vibrato times a second and fades to nothing at the end.</summary>
        static Vector3 Shake(float k, float duration, float strength, int vibrato, bool fadeOut, int seed)
        {
            if (k >= 1f) return Vector3.zero;
            var r = new System.Random(seed + (int)(k * duration * vibrato));
            float a = strength * (fadeOut ? 1f - k : 1f);
            return new Vector3((float)(r.NextDouble() * 2 - 1) * a, (float)(r.NextDouble() * 2 - 1) * a, (float)(r.NextDouble() * 2 - 1) * a);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, duration, () => target.localScale, v => target.localScale = v, endValue);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, Vector3.one * endValue, duration);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return To(target, duration, () => target.position, v => target.position = v, endValue, snapping);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return To(target, duration, () => target.position, v => target.position = v, endValue, snapping, 0);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return To(target, duration, () => target.localPosition, v => target.localPosition = v, endValue, snapping);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return To(target, duration, () => target.localPosition, v => target.localPosition = v, endValue, snapping, 1);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return To(target, duration, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, snapping);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return To(target, duration, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, snapping, 1);
        }

        /// <summary>Moves one axis (0 x, 1 y, 2 z) of a vector value; the other axes keep their values at each step.</summary>
        static Tweener To(object target, float duration, Func<Vector3> get, Action<Vector3> set, float end, bool snapping, int axis)
        {
            return new Tweener(target, duration, () =>
            {
                float s = get()[axis];
                return k =>
                {
                    Vector3 v = get();
                    v[axis] = s + (end - s) * k;
                    set(Snap(v, snapping));
                };
            });
        }

        public static Tweener DOBlendableMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false)
        {
            return By(target, duration, false, byValue, snapping);
        }

        public static Tweener DOBlendableLocalMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false)
        {
            return By(target, duration, true, byValue, snapping);
        }

        /// <summary>Turns the rotation to the given euler angles along the shortest way.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Quaternion s = target.rotation, e = Quaternion.Euler(endValue);
                return k => target.rotation = Quaternion.SlerpUnclamped(s, e, k);
            });
        }

        public static Tweener DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 s = target.position;
                return k => target.position = Snap(s + (endValue - s) * k + Vector3.up * (jumpPower * Math.Abs((float)Math.Sin(k * Math.PI * numJumps))), snapping);
            });
        }

        /// <summary>
        /// randomness is ignored in this stub; in DOTween it limits how far, in degrees, each shake
        /// may turn from the last one's direction.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            int seed = Environment.TickCount;
            return new Tweener(target, duration, () =>
            {
                Vector3 s = target.localPosition;
                return k => target.localPosition = Snap(s + Shake(k, duration, strength, vibrato, fadeOut, seed), snapping);
            });
        }

        /// <summary>
        /// randomness is ignored here too, unlike DOTween, where it sets the spread of each shake's
        /// direction.
        /// </summary>
        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            int seed = Environment.TickCount;
            return new Tweener(target, duration, () =>
            {
                Quaternion s = target.localRotation;
                return k => target.localRotation = s * Quaternion.Euler(Shake(k, duration, strength, vibrato, fadeOut, seed));
            });
        }

        /// <summary>Swings the scale towards start + punch and back vibrato times, elasticity scaling the swings past the start, fading to the start.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 s = target.localScale;
                return k =>
                {
                    float w = (float)Math.Sin(k * Math.PI * vibrato);
                    target.localScale = s + punch * ((w < 0f ? w * elasticity : w) * (1f - k));
                };
            });
        }

        public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }
    }
}
