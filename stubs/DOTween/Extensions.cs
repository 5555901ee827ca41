// Stand-in for DOTween's DG.Tweening shortcut, settings and control extension methods (tween library stand-in).
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
        }

        // Moves a vector property from its value on the first frame to endValue.
        private static Tweener To(Transform target, System.Func<Vector3> getter, System.Action<Vector3> setter, Vector3 endValue, float duration)
        {
            Vector3 from = Vector3.zero;
            Tweener t = new Tweener(duration,
                () => from = getter(),
                f => setter(Vector3.LerpUnclamped(from, endValue, f)));
            t.unityTarget = target;
            DOTween.Register(t);
            return t;
        }

        // Fades the colour's alpha only.
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            float from = 0f;
            Tweener t = new Tweener(duration,
                () => from = target.color.a,
                f =>
                {
                    Color c = target.color;
                    c.a = from + (endValue - from) * f;
                    target.color = c;
                });
            t.unityTarget = target;
            DOTween.Register(t);
            return t;
        }
    }

    public static class TweenSettingsExtensions
    {
        // Adds the tween at the end of the sequence; the sequence then plays it.
        public static Sequence Append(this Sequence s, Tween t)
        {
            s.AppendStep(t);
            return s;
        }

        // Runs the action once the tween completes.
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class TweenExtensions
    {
        // Stops the tween; with complete, it first jumps to its end and fires onComplete.
        public static void Kill(this Tween t, bool complete = false)
        {
            t.DoKill(complete);
        }
    }
}
