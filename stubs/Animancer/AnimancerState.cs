// Stand-in for Animancer's Animancer.AnimancerState, ClipState, ClipState.Transition and AnimancerPlayable (animation library stand-in).
using System;
using UnityEngine;

namespace Animancer
{
    public abstract class AnimancerState
    {
        private float time;
        private bool endCalled;

        // Counts the times Time was set, so that Advance notices a callback restarting the state.
        private int timeVersion;

        public AnimancerEvent.Sequence Events { get; internal set; } = new AnimancerEvent.Sequence();

        public bool IsPlaying { get; internal set; }

        public float Speed { get; set; } = 1f;

        public abstract float Length { get; }

        // Seconds since the state started; setting it lets every event and OnEnd come again when
        // Time reaches them.
        public float Time
        {
            get { return time; }
            set
            {
                time = value;
                endCalled = false;
                timeVersion++;
                Events.ResetFired();
            }
        }

        // Time as a fraction of Length (0 when Length is 0).
        public float NormalizedTime
        {
            get { return Length > 0f ? time / Length : 0f; }
            set { Time = value * Length; }
        }

        internal void Stop()
        {
            IsPlaying = false;
            Time = 0f;
        }

        // Moves Time on by deltaTime at Speed, then fires, in order of normalizedTime, each event
        // not yet fired whose normalizedTime the state has reached (with Length 0 the state is at
        // its end at once, so all of them), and last OnEnd on the first frame Time reaches Length.
        // Each fires once until Time is set again. A callback that stops this state, restarts it or
        // replaces its events ends the firing for this frame.
        internal void Advance(float deltaTime)
        {
            time += deltaTime * Speed;
            AnimancerEvent.Sequence events = Events;
            int timeVersion = this.timeVersion;
            float normalized = Length > 0f ? time / Length : 1f;
            int index;
            while ((index = events.NextDue(normalized)) >= 0)
            {
                events.FireAt(index);
                if (!IsPlaying || Events != events || this.timeVersion != timeVersion)
                {
                    return;
                }
            }
            if (endCalled || time < Length)
            {
                return;
            }
            endCalled = true;
            Action onEnd = Events.OnEnd;
            if (onEnd == null)
            {
                return;
            }
            AnimancerState previous = AnimancerPlayable.EndingState;
            AnimancerPlayable.EndingState = this;
            try
            {
                onEnd();
            }
            finally
            {
                AnimancerPlayable.EndingState = previous;
            }
        }
    }

    public class ClipState : AnimancerState
    {
        private readonly AnimationClip clip;

        public ClipState(AnimationClip clip)
        {
            this.clip = clip;
        }

        public AnimationClip Clip
        {
            get { return clip; }
        }

        public override float Length
        {
            get { return clip != null ? clip.length : 0f; }
        }

        // What a character's prefab sets up for one animation: its clip and the events a state
        // playing it gets.
        [Serializable]
        public class Transition
        {
            public AnimationClip Clip;

            public AnimancerEvent.Sequence.Serializable Events = new AnimancerEvent.Sequence.Serializable();

            public float MaximumDuration
            {
                get { return Clip != null ? Clip.length : 0f; }
            }
        }
    }

    public sealed class AnimancerPlayable
    {
        private AnimancerPlayable()
        {
        }

        // The state whose OnEnd is running, if any.
        internal static AnimancerState EndingState;

        // Inside an OnEnd callback: the ending state's remaining time at its speed, at least
        // minDuration (by default Animancer's default fade of 0.25 s); elsewhere minDuration.
        public static float GetFadeOutDuration(float minDuration = 0.25f)
        {
            AnimancerState state = EndingState;
            if (state == null || state.Speed == 0f)
            {
                return minDuration;
            }
            float remaining = (state.Length - state.Time) / Math.Abs(state.Speed);
            return Math.Max(minDuration, remaining);
        }
    }
}
