// Stand-in for Unity's coroutine yield types: Coroutine, YieldInstruction, WaitForSeconds, WaitUntil... (engine stand-in).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.CoreInternal;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        /// <summary>
        /// Unlike Unity, whose Coroutine is only a handle to engine-side state, this stub keeps the
        /// running state on the object: the stack holds the nested enumerators, with the root at
        /// the bottom.
        /// </summary>
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal WaitKind m_Wait;
        internal int m_YieldFrame;
        internal int m_EndOfFrameFrame;
        internal float m_ResumeTime;
        internal Func<bool> m_Condition;

        internal Coroutine(MonoBehaviour owner, IEnumerator root)
        {
            m_Owner = owner;
            m_Root = root;
            m_Stack.Push(root);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate)
        {
            m_Predicate = predicate;
        }

        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;

        public WaitWhile(Func<bool> predicate)
        {
            m_Predicate = predicate;
        }

        public override bool keepWaiting => m_Predicate();
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float m_WaitUntil = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0f)
                {
                    m_WaitUntil = Time.realtimeSinceStartup + waitTime;
                }
                bool wait = Time.realtimeSinceStartup < m_WaitUntil;
                if (!wait)
                {
                    m_WaitUntil = -1f;
                }
                return wait;
            }
        }
    }

    // Scene loads and other engine operations; completes on a later frame of the frame driver.
    public class AsyncOperation : YieldInstruction
    {
        private bool m_IsDone;
        private Action<AsyncOperation> m_Completed;
        internal Action m_OnActivationAllowed;
        private bool m_AllowSceneActivation = true;

        public bool isDone => m_IsDone;

        public float progress { get; internal set; }

        public bool allowSceneActivation
        {
            get { return m_AllowSceneActivation; }
            set
            {
                bool was = m_AllowSceneActivation;
                m_AllowSceneActivation = value;
                if (value && !was && m_OnActivationAllowed != null)
                {
                    Action a = m_OnActivationAllowed;
                    m_OnActivationAllowed = null;
                    a();
                }
            }
        }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_IsDone)
                {
                    value(this);
                }
                else
                {
                    m_Completed += value;
                }
            }
            remove
            {
                m_Completed -= value;
            }
        }

        internal void Complete()
        {
            if (m_IsDone)
            {
                return;
            }
            progress = 1f;
            m_IsDone = true;
            Action<AsyncOperation> handlers = m_Completed;
            m_Completed = null;
            if (handlers != null)
            {
                try
                {
                    handlers(this);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
