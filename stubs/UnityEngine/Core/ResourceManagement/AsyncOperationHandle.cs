// Stand-in for Unity Addressables' UnityEngine.ResourceManagement.AsyncOperations (engine stand-in): handles that complete on a later frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None = 0,
        Succeeded = 1,
        Failed = 2
    }

    public struct DownloadStatus
    {
        public long TotalBytes;
        public long DownloadedBytes;
        public bool IsDone;

        public float Percent => TotalBytes > 0 ? (float)DownloadedBytes / TotalBytes : (IsDone ? 1f : 0f);
    }

    // The shared state behind copies of a handle.
    internal sealed class AsyncOp
    {
        private sealed class Listener
        {
            public Delegate Original;
            public Action Invoke;
        }

        private readonly List<Listener> m_Listeners = new List<Listener>();

        internal int Version;
        internal object Result;
        internal AsyncOperationStatus Status;
        internal Exception OperationException;
        internal bool IsDone;
        internal string DebugName;
        // Called when the last reference is released (an instance is destroyed, for example).
        internal Action OnRelease;
        internal bool AutoRelease;
        private int m_RefCount = 1;

        internal AsyncOp(string debugName)
        {
            DebugName = debugName;
        }

        internal void AddListener(Delegate original, Action invoke)
        {
            // An operation that is already done runs the new callback at once, inside the add,
            // while Addressables defers it to a later update.
            if (IsDone)
            {
                Run(invoke);
                return;
            }
            m_Listeners.Add(new Listener { Original = original, Invoke = invoke });
        }

        internal void RemoveListener(Delegate original)
        {
            m_Listeners.RemoveAll(l => Equals(l.Original, original));
        }

        internal void Succeed(object result)
        {
            Result = result;
            Status = AsyncOperationStatus.Succeeded;
            Finish();
        }

        internal void Fail(Exception exception)
        {
            OperationException = exception;
            Status = AsyncOperationStatus.Failed;
            Finish();
        }

        private void Finish()
        {
            IsDone = true;
            Listener[] listeners = m_Listeners.ToArray();
            m_Listeners.Clear();
            foreach (Listener l in listeners)
            {
                Run(l.Invoke);
            }
            if (AutoRelease)
            {
                Release();
            }
        }

        private static void Run(Action invoke)
        {
            try
            {
                invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal void Acquire()
        {
            m_RefCount++;
        }

        internal void Release()
        {
            if (m_RefCount <= 0)
            {
                return;
            }
            m_RefCount--;
            if (m_RefCount == 0)
            {
                Version++;
                m_Listeners.Clear();
                Action onRelease = OnRelease;
                OnRelease = null;
                onRelease?.Invoke();
            }
        }
    }

    public struct AsyncOperationHandle : IEnumerator, IEquatable<AsyncOperationHandle>
    {
        internal readonly AsyncOp m_Op;
        internal readonly int m_Version;

        internal AsyncOperationHandle(AsyncOp op)
            : this(op, op != null ? op.Version : 0)
        {
        }

        internal AsyncOperationHandle(AsyncOp op, int version)
        {
            m_Op = op;
            m_Version = version;
        }

        internal AsyncOp Op
        {
            get
            {
                if (!IsValid())
                {
                    throw new Exception("Attempting to use an invalid operation handle");
                }
                return m_Op;
            }
        }

        public bool IsValid()
        {
            return m_Op != null && m_Op.Version == m_Version;
        }

        public bool IsDone => !IsValid() || m_Op.IsDone;

        public AsyncOperationStatus Status => Op.Status;

        public object Result => Op.Result;

        /// <summary>
        /// This reads 0 until the operation is done and 1 after, with no values in between, while
        /// Addressables reports the operation's progress as it runs.
        /// </summary>
        public float PercentComplete => Op.IsDone ? 1f : 0f;

        public Exception OperationException => Op.OperationException;

        public event Action<AsyncOperationHandle> Completed
        {
            add
            {
                AsyncOperationHandle self = this;
                Op.AddListener(value, () => value(self));
            }
            remove
            {
                Op.RemoveListener(value);
            }
        }

        public AsyncOperationHandle<T> Convert<T>()
        {
            return new AsyncOperationHandle<T>(m_Op, m_Version);
        }

        public DownloadStatus GetDownloadStatus()
        {
            // The byte counts are always zero here, so Percent is 0 before completion and 1 after,
            // while Addressables fills them in for operations that download.
            return new DownloadStatus { TotalBytes = 0, DownloadedBytes = 0, IsDone = Op.IsDone };
        }

        public void Release()
        {
            Op.Release();
        }

        public bool Equals(AsyncOperationHandle other) => ReferenceEquals(m_Op, other.m_Op) && m_Version == other.m_Version;

        public override bool Equals(object obj) => obj is AsyncOperationHandle h && Equals(h);

        public override int GetHashCode() => m_Op == null ? 0 : m_Op.GetHashCode() * 17 + m_Version;

        object IEnumerator.Current => null;

        bool IEnumerator.MoveNext() => !IsDone;

        void IEnumerator.Reset()
        {
        }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator, IEquatable<AsyncOperationHandle<TObject>>
    {
        internal readonly AsyncOp m_Op;
        internal readonly int m_Version;

        internal AsyncOperationHandle(AsyncOp op)
            : this(op, op != null ? op.Version : 0)
        {
        }

        internal AsyncOperationHandle(AsyncOp op, int version)
        {
            m_Op = op;
            m_Version = version;
        }

        private AsyncOp Op => ((AsyncOperationHandle)this).Op;

        public bool IsValid()
        {
            return m_Op != null && m_Op.Version == m_Version;
        }

        public bool IsDone => !IsValid() || m_Op.IsDone;

        public AsyncOperationStatus Status => Op.Status;

        public TObject Result => Op.Result is TObject t ? t : default(TObject);

        public float PercentComplete => Op.IsDone ? 1f : 0f;

        public Exception OperationException => Op.OperationException;

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                AsyncOperationHandle<TObject> self = this;
                Op.AddListener(value, () => value(self));
            }
            remove
            {
                Op.RemoveListener(value);
            }
        }

        public DownloadStatus GetDownloadStatus()
        {
            return ((AsyncOperationHandle)this).GetDownloadStatus();
        }

        public void Release()
        {
            Op.Release();
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> obj)
        {
            return new AsyncOperationHandle(obj.m_Op, obj.m_Version);
        }

        public bool Equals(AsyncOperationHandle<TObject> other) => ReferenceEquals(m_Op, other.m_Op) && m_Version == other.m_Version;

        public override bool Equals(object obj) => obj is AsyncOperationHandle<TObject> h && Equals(h);

        public override int GetHashCode() => m_Op == null ? 0 : m_Op.GetHashCode() * 17 + m_Version;

        object IEnumerator.Current => null;

        bool IEnumerator.MoveNext() => !IsDone;

        void IEnumerator.Reset()
        {
        }
    }
}
