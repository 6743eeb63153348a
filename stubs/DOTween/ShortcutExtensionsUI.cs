// Stand-in for DOTween's UI shortcuts (DG.Tweening): fades of canvas groups and graphics, image fill and scroll
// positions, and eases given as an AnimationCurve.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensionsUI
    {
        static Tweener To(object target, float duration, System.Func<float> get, System.Action<float> set, float end)
        {
            return new Tweener(target, duration, () =>
            {
                float s = get();
                return k => set(s + (end - s) * k);
            });
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return To(target, duration, () => target.alpha, v => target.alpha = v, endValue);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return To(target, duration, () => target.color.a, v => { var c = target.color; c.a = v; target.color = c; }, endValue);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            return To(target, duration, () => target.fillAmount, v => target.fillAmount = v, endValue);
        }

        public static Tweener DOHorizontalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
        {
            return To(target, duration, () => target.horizontalNormalizedPosition, v => target.horizontalNormalizedPosition = snapping ? Mathf.Round(v) : v, endValue);
        }

        public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
        {
            return To(target, duration, () => target.verticalNormalizedPosition, v => target.verticalNormalizedPosition = snapping ? Mathf.Round(v) : v, endValue);
        }

        /// <summary>The curve, read over 0..1, gives the fraction of the way at each fraction of the time.</summary>
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            t.m_curve = animCurve.Evaluate;
            return t;
        }
    }
}
