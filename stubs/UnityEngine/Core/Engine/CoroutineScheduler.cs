// Stand-in for Unity's coroutine scheduler (engine stand-in): steps coroutines on the stand-in's frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.CoreInternal
{
    internal enum WaitKind
    {
        None,
        NextFrame,
        Seconds,
        EndOfFrame,
        Condition
    }

    internal static class CoroutineScheduler
    {
        private static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (owner.m_Destroyed || owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(owner, routine);
            s_Running.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.m_Owner, owner))
            {
                Finish(routine);
            }
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in s_Running.ToArray())
            {
                if (ReferenceEquals(c.m_Owner, owner) && ReferenceEquals(c.m_Root, routine))
                {
                    Finish(c);
                }
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_Running.ToArray())
            {
                if (ReferenceEquals(c.m_Owner, owner))
                {
                    Finish(c);
                }
            }
        }

        private static void Finish(Coroutine c)
        {
            c.m_Done = true;
            c.m_Stack.Clear();
            s_Running.Remove(c);
        }

        // Runs the coroutine until it waits on something or ends.
        private static void Step(Coroutine c)
        {
            c.m_Wait = WaitKind.None;
            c.m_Condition = null;
            while (!c.m_Done)
            {
                IEnumerator top = c.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_Owner);
                    Finish(c);
                    return;
                }
                if (c.m_Done)
                {
                    return;
                }
                if (!moved)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0)
                    {
                        Finish(c);
                        return;
                    }
                    continue;
                }
                if (SetWait(c, top.Current))
                {
                    return;
                }
            }
        }

        // Returns false when the coroutine goes on at once (a nested enumerator was pushed).
        private static bool SetWait(Coroutine c, object y)
        {
            c.m_YieldFrame = Time.frameCount;
            if (y == null)
            {
                c.m_Wait = WaitKind.NextFrame;
                return true;
            }
            if (y is WaitForSeconds wfs)
            {
                c.m_Wait = WaitKind.Seconds;
                c.m_ResumeTime = Time.time + wfs.m_Seconds;
                return true;
            }
            if (y is WaitForEndOfFrame)
            {
                c.m_Wait = WaitKind.EndOfFrame;
                c.m_EndOfFrameFrame = FrameDriver.Phase >= FramePhase.EndOfFrame || FrameDriver.Phase == FramePhase.Idle
                    ? Time.frameCount + 1
                    : Time.frameCount;
                return true;
            }
            if (y is Coroutine other)
            {
                c.m_Wait = WaitKind.Condition;
                c.m_Condition = () => other.m_Done;
                return true;
            }
            if (y is AsyncOperation op)
            {
                c.m_Wait = WaitKind.Condition;
                c.m_Condition = () => op.isDone;
                return true;
            }
            if (y is IEnumerator nested)
            {
                c.m_Stack.Push(nested);
                return false;
            }
            // Any other yielded object with a bool isDone or IsDone property is polled until it
            // turns true; in Unity such an object is treated like yield null and delays the
            // coroutine by one frame only, unless it is an AsyncOperation or an enumerator.
            PropertyInfo isDone = y.GetType().GetProperty("isDone") ?? y.GetType().GetProperty("IsDone");
            if (isDone != null && isDone.PropertyType == typeof(bool))
            {
                c.m_Wait = WaitKind.Condition;
                c.m_Condition = () => (bool)isDone.GetValue(y);
                return true;
            }
            c.m_Wait = WaitKind.NextFrame;
            return true;
        }

        private static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (endOfFrame)
            {
                return c.m_Wait == WaitKind.EndOfFrame && c.m_EndOfFrameFrame <= Time.frameCount;
            }
            switch (c.m_Wait)
            {
                case WaitKind.NextFrame:
                    return Time.frameCount > c.m_YieldFrame;
                case WaitKind.Seconds:
                    return Time.frameCount > c.m_YieldFrame && Time.time >= c.m_ResumeTime;
                case WaitKind.Condition:
                    try
                    {
                        return c.m_Condition();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, c.m_Owner);
                        Finish(c);
                        return false;
                    }
                default:
                    return false;
            }
        }

        // One pass over the running coroutines (the yield-null phase or the end-of-frame phase).
        internal static void Tick(bool endOfFrame)
        {
            foreach (Coroutine c in s_Running.ToArray())
            {
                if (c.m_Done)
                {
                    continue;
                }
                MonoBehaviour owner = c.m_Owner;
                if (owner.m_Destroyed || owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
                {
                    Finish(c);
                    continue;
                }
                if (Ready(c, endOfFrame) && !c.m_Done)
                {
                    Step(c);
                }
            }
        }

        internal static void Reset()
        {
            foreach (Coroutine c in s_Running)
            {
                c.m_Done = true;
            }
            s_Running.Clear();
        }
    }
}
