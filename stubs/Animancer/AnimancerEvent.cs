// Stand-in for Animancer's Animancer.AnimancerEvent and AnimancerEvent.Sequence (animation library stand-in).
using System;
using System.Collections.Generic;

namespace Animancer
{
    /// <summary>
    /// A callback to run when a state reaches a point of its clip, given as a fraction of its length.
    /// </summary>
    public partial struct AnimancerEvent
    {
        public float normalizedTime;

        public Action callback;

        public AnimancerEvent(float normalizedTime, Action callback)
        {
            this.normalizedTime = normalizedTime;
            this.callback = callback;
        }

        /// <summary>
        /// A state's events, kept in order of normalizedTime (events with equal times keep the
        /// order they were added in), plus its OnEnd. The owning state fires them as it plays: see
        /// AnimancerState.Advance.
        /// </summary>
        public sealed class Sequence
        {
            private readonly List<AnimancerEvent> events = new List<AnimancerEvent>();

            // Parallel to events: whether each one has fired since the state's Time was last set.
            private readonly List<bool> fired = new List<bool>();

            // Called when the state's Time reaches its Length. RemoveAll leaves it in place.
            public Action OnEnd { get; set; }

            public int Count
            {
                get { return events.Count; }
            }

            public AnimancerEvent this[int index]
            {
                get { return events[index]; }
            }

            // Inserts the event after every event with a normalizedTime not greater than its own.
            public void Add(AnimancerEvent animancerEvent)
            {
                int index = events.Count;
                while (index > 0 && events[index - 1].normalizedTime > animancerEvent.normalizedTime)
                {
                    index--;
                }
                events.Insert(index, animancerEvent);
                fired.Insert(index, false);
            }

            // Removes every event; OnEnd stays.
            public void RemoveAll()
            {
                events.Clear();
                fired.Clear();
            }

            // A transition's events as its asset holds them; Sequence is made on first use.
            public class Serializable
            {
                private Sequence sequence;

                public Sequence Sequence
                {
                    get { return sequence ?? (sequence = new Sequence()); }
                }
            }

            internal void ResetFired()
            {
                for (int i = 0; i < fired.Count; i++)
                {
                    fired[i] = false;
                }
            }

            // The first event not yet fired whose normalizedTime is at most normalized, or -1.
            internal int NextDue(float normalized)
            {
                for (int i = 0; i < events.Count; i++)
                {
                    if (!fired[i] && events[i].normalizedTime <= normalized)
                    {
                        return i;
                    }
                }
                return -1;
            }

            // Marks the event fired, then runs its callback.
            internal void FireAt(int index)
            {
                fired[index] = true;
                events[index].callback?.Invoke();
            }
        }
    }
}
