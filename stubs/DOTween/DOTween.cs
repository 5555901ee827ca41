// Stand-in for DOTween's DG.Tweening.DOTween static class (tween library stand-in).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        private static TweenRunner runner;

        public static Sequence Sequence()
        {
            Sequence s = new Sequence();
            Register(s);
            return s;
        }

        // Hands a new tween to the hidden runner, created on first use and kept across scene loads.
        internal static void Register(Tween t)
        {
            if (runner == null)
            {
                GameObject go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<TweenRunner>();
            }
            runner.Tweens.Add(t);
        }
    }

    /// <summary>
    /// Hidden component that advances the top-level tweens by Time.deltaTime each frame. Tweens
    /// whose Unity target was destroyed are killed silently; one whose callback throws is logged and
    /// killed.
    /// </summary>
    internal sealed class TweenRunner : MonoBehaviour
    {
        internal readonly List<Tween> Tweens = new List<Tween>();

        private void Update()
        {
            float dt = Time.deltaTime;
            foreach (Tween t in Tweens.ToArray())
            {
                if (!t.IsActive || t.nested)
                {
                    Tweens.Remove(t);
                    continue;
                }
                if (t.TargetDestroyed)
                {
                    t.IsActive = false;
                    Tweens.Remove(t);
                    continue;
                }
                try
                {
                    if (t.Advance(dt))
                    {
                        Tweens.Remove(t);
                    }
                }
                catch (Exception e)
                {
                    t.IsActive = false;
                    Tweens.Remove(t);
                    Debug.LogException(e);
                }
            }
        }
    }
}
