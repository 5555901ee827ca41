// Stand-in for More Effective Coroutines' MEC.Timing, Segment and CoroutineHandle (coroutine library stand-in).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MEC
{
    public enum Segment
    {
        Update,
        FixedUpdate
    }

    public struct CoroutineHandle
    {
        internal readonly int Id;

        internal CoroutineHandle(int id)
        {
            Id = id;
        }
    }

    /// <summary>
    /// Runs IEnumerator&lt;float&gt; coroutines on the stand-in's frames. A coroutine runs its first step
    /// at once in RunCoroutine; each yielded value is the Time.time at which it resumes (a value not
    /// after the current time resumes on the next frame, never on the frame that yielded it). The stand-in has no fixed-step loop, so
    /// every segment runs in the hidden runner's Update.
    /// </summary>
    public class Timing : MonoBehaviour
    {
        private static Timing instance;
        private static int nextId;

        private readonly List<Routine> routines = new List<Routine>();

        private sealed class Routine
        {
            internal int Id;
            internal IEnumerator<float> Body;
            internal float ResumeAt;
            internal int LastFrame;
        }

        // The Time.time at which a coroutine that yields this value resumes.
        public static float WaitForSeconds(float waitTime)
        {
            if (float.IsNaN(waitTime))
            {
                waitTime = 0f;
            }
            return Time.time + waitTime;
        }

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, Segment segment)
        {
            if (coroutine == null)
            {
                return default(CoroutineHandle);
            }
            if (instance == null)
            {
                GameObject go = new GameObject("Timing Controller");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<Timing>();
            }
            Routine r = new Routine { Id = ++nextId, Body = coroutine };
            if (Step(r))
            {
                instance.routines.Add(r);
            }
            return new CoroutineHandle(r.Id);
        }

        // Ends the handle's coroutine; the number ended, 0 when it has ended already.
        public static int KillCoroutines(CoroutineHandle handle)
        {
            return instance == null ? 0 : instance.routines.RemoveAll(r => r.Id == handle.Id);
        }

        // Runs one step; false when the coroutine has ended or thrown (logged).
        private static bool Step(Routine r)
        {
            r.LastFrame = Time.frameCount;
            try
            {
                if (!r.Body.MoveNext())
                {
                    return false;
                }
                r.ResumeAt = r.Body.Current;
                return true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        private void Update()
        {
            float now = Time.time;
            foreach (Routine r in routines.ToArray())
            {
                if (r.LastFrame != Time.frameCount && r.ResumeAt <= now && !Step(r))
                {
                    routines.Remove(r);
                }
            }
        }
    }
}
