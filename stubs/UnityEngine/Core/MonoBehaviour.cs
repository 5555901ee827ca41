// Stand-in for Unity's UnityEngine.MonoBehaviour (engine stand-in): life-cycle state and coroutines.
using System;
using System.Collections;
using UnityEngine.CoreInternal;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        // Life-cycle state, driven by CoreInternal.Lifecycle and the frame driver.
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_OnEnableCalled;
        internal bool m_OnDestroyDue;

        // Runs the routine up to its first yield now; the rest runs on later frames.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            return CoroutineScheduler.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            CoroutineScheduler.Stop(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            CoroutineScheduler.Stop(this, routine);
        }

        public void StopAllCoroutines()
        {
            CoroutineScheduler.StopAll(this);
        }
    }
}
