// Stand-in for Animancer's Animancer.AnimancerComponent (animation library stand-in).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Animancer
{
    public enum FadeMode
    {
        FixedSpeed
    }

    /// <summary>
    /// Plays one state at a time (no blending: a fade duration is accepted and the previous state
    /// stops at once). Each frame the playing state's Time advances by Time.deltaTime times its
    /// Speed; each of its events is called, once per play, on the first frame its NormalizedTime
    /// reaches the event's normalizedTime, and on the first frame its Time reaches its Length (the
    /// clip's length, 0 without a clip) its Events.OnEnd is called, once per play, after the events.
    /// So events and OnEnd come on a later frame, never inside Play, and callers may set them after
    /// Play returns. Play gives the state the transition's event sequence.
    /// </summary>
    public class AnimancerComponent : MonoBehaviour
    {
        public enum DisableAction
        {
            Stop,
            Pause
        }

        private readonly Dictionary<object, AnimancerState> states = new Dictionary<object, AnimancerState>();
        private AnimancerState current;

        // Stop (the default) stops the playing state when the component is disabled; Pause keeps it
        // where it is, to go on when enabled again.
        public DisableAction ActionOnDisable { get; set; } = DisableAction.Stop;

        public AnimancerState Play(ClipState.Transition transition)
        {
            if (transition == null)
            {
                throw new ArgumentNullException(nameof(transition));
            }
            object key = (object)transition.Clip ?? transition;
            if (!states.TryGetValue(key, out AnimancerState state))
            {
                state = new ClipState(transition.Clip);
                states.Add(key, state);
            }
            if (current != null && current != state)
            {
                current.Stop();
            }
            if (!state.IsPlaying)
            {
                state.Time = 0f;
            }
            current = state;
            state.Events = transition.Events.Sequence;
            state.IsPlaying = true;
            return state;
        }

        public AnimancerState Play(ClipState.Transition transition, float fadeDuration, FadeMode mode = FadeMode.FixedSpeed)
        {
            return Play(transition);
        }

        private void Update()
        {
            if (current != null && current.IsPlaying)
            {
                current.Advance(Time.deltaTime);
            }
        }

        private void OnDisable()
        {
            if (ActionOnDisable == DisableAction.Stop && current != null)
            {
                current.Stop();
            }
        }
    }
}
