// Stand-in for DOTween (namespace DG.Tweening): a tween only passes game time, then sets its end
// value and calls OnComplete. Yielding a tween waits one frame.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tween
    {
        internal TweenCallback Completed;
        internal System.Action Apply;
        internal bool Killed;
        internal bool Finished;

        internal Tween(Object owner, float duration, System.Action apply)
        {
            Apply = apply;
            EngineRuntime.After(duration, owner, () =>
            {
                if (Killed) return;
                Finished = true;
                Apply();
                Completed?.Invoke();
            });
        }
    }

    public class Tweener : Tween
    {
        internal Tweener(Object owner, float duration, System.Action apply) : base(owner, duration, apply) { }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween { return t; }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t.Killed || t.Finished) return;
            t.Killed = true;
            if (!complete) return;
            t.Apply();
            t.Completed?.Invoke();
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.Completed = action; return t; }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            return new Tweener(target, duration, () => target.volume = endValue);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, duration, () => target.localScale = endValue);
        }
    }

    public static class ShortcutExtensions43
    {
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return new Tweener(target, duration, () => target.color = new Color(target.color.r, target.color.g, target.color.b, endValue));
        }
    }

    public static class ShortcutExtensions46
    {
        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            return new Tweener(target, duration, () => target.fillAmount = endValue);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            // The snapping argument is ignored in this stub. In DOTween, snapping rounds the
            // tweened position to whole values.
            return new Tweener(target, duration, () => target.anchoredPosition = endValue);
        }
    }
}
