// Stand-in for DOTween's DG.Tweening.Tween, Tweener, Sequence and TweenCallback (tween library stand-in).
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// A tween plays on the stand-in's frames: each frame advances it by Time.deltaTime until its
    /// duration has passed, then it sets its end value, fires onComplete and is killed.
    /// </summary>
    public abstract class Tween
    {
        public TweenCallback onComplete;

        internal float duration;
        internal float elapsed;
        internal bool started;
        internal bool IsActive = true;

        // Set when the tween is owned by a sequence rather than by the runner.
        internal bool nested;

        // Unity object whose destruction kills the tween (DOTween's safe mode).
        internal UnityEngine.Object unityTarget;

        internal bool TargetDestroyed
        {
            get { return !ReferenceEquals(unityTarget, null) && unityTarget == null; }
        }

        // Moves the playhead to the given time, starting the tween on the first call.
        internal abstract void Goto(float time);

        // Advances by dt; returns true when the tween has reached its end (onComplete then fired).
        internal bool Advance(float dt)
        {
            elapsed = Math.Min(elapsed + dt, duration);
            Goto(elapsed);
            if (elapsed >= duration)
            {
                IsActive = false;
                onComplete?.Invoke();
                return true;
            }
            return false;
        }

        internal void DoKill(bool complete)
        {
            if (!IsActive)
            {
                return;
            }
            if (complete)
            {
                elapsed = duration;
                Goto(duration);
                IsActive = false;
                onComplete?.Invoke();
            }
            IsActive = false;
        }
    }

    /// <summary>
    /// Moves one value from the value found when it starts to its end value, with DOTween's default
    /// ease (OutQuad).
    /// </summary>
    public class Tweener : Tween
    {
        private readonly Action capture;
        private readonly Action<float> apply;

        // capture reads the start value; apply writes the value at an eased fraction (0..1).
        internal Tweener(float duration, Action capture, Action<float> apply)
        {
            this.duration = Math.Max(0f, duration);
            this.capture = capture;
            this.apply = apply;
        }

        internal override void Goto(float time)
        {
            if (!started)
            {
                started = true;
                capture();
            }
            float t = duration > 0f ? Math.Clamp(time / duration, 0f, 1f) : 1f;
            float eased = 1f - (1f - t) * (1f - t);
            apply(eased);
        }
    }

    /// <summary>
    /// Plays its appended tweens one after another; it completes after the last one.
    /// </summary>
    public sealed class Sequence : Tween
    {
        private readonly List<KeyValuePair<float, Tween>> steps = new List<KeyValuePair<float, Tween>>();

        internal Sequence()
        {
        }

        internal void AppendStep(Tween t)
        {
            if (t == null)
            {
                return;
            }
            t.nested = true;
            steps.Add(new KeyValuePair<float, Tween>(duration, t));
            duration += t.duration;
        }

        internal override void Goto(float time)
        {
            foreach (KeyValuePair<float, Tween> step in steps)
            {
                Tween t = step.Value;
                if (!t.IsActive || time < step.Key)
                {
                    continue;
                }
                if (t.TargetDestroyed)
                {
                    t.IsActive = false;
                    continue;
                }
                t.elapsed = Math.Min(time - step.Key, t.duration);
                t.Goto(t.elapsed);
                if (t.elapsed >= t.duration)
                {
                    t.IsActive = false;
                    t.onComplete?.Invoke();
                }
            }
        }
    }
}
