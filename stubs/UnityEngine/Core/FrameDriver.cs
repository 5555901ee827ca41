// Frame driver: not part of Unity. The stand-in's player loop, which the start program and the tests run frame by frame.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.CoreInternal;

namespace UnityEngine
{
    internal enum FramePhase
    {
        Idle,
        Pending,
        Start,
        Update,
        Coroutines,
        LateUpdate,
        EndOfFrame,
        Destroy
    }

    public static class FrameDriver
    {
        private static string s_ContentRoot;
        private static string s_PersistentDataPath;
        private static readonly List<Action> s_NextFrame = new List<Action>();

        internal static FramePhase Phase = FramePhase.Idle;

        // Seconds the clock advances each frame (Time.deltaTime at time scale 1).
        public const float FrameStep = 1f / 30f;

        // Raised at the start of every frame, before pending loads complete.
        public static event Action BeforeFrame;

        // Raised at the end of every frame, after destroys and before the clock advances.
        public static event Action AfterFrame;

        // Raised by Reset so other stand-ins can clear their own static registries.
        public static event Action Resetting;

        // The src/Content folder; found by FindContentRoot when not set.
        public static string ContentRoot
        {
            get
            {
                if (s_ContentRoot == null)
                {
                    s_ContentRoot = FindContentRoot();
                }
                return s_ContentRoot;
            }
            set
            {
                s_ContentRoot = value;
                ContentCatalog.Clear();
            }
        }

        // Folder behind Application.persistentDataPath (default: <temp>/UnityStandIn/persistent).
        public static string PersistentDataPath
        {
            get { return s_PersistentDataPath ?? Path.Combine(Path.GetTempPath(), "UnityStandIn", "persistent"); }
            set { s_PersistentDataPath = value; }
        }

        // Set by Application.Quit.
        public static bool QuitRequested { get; set; }

        // True while Frame() runs.
        public static bool InFrame => Phase != FramePhase.Idle;

        // Walks up from AppContext.BaseDirectory and the current directory to a folder holding src/Content/catalog.json.
        public static string FindContentRoot()
        {
            foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                DirectoryInfo dir = string.IsNullOrEmpty(start) ? null : new DirectoryInfo(start);
                while (dir != null)
                {
                    string candidate = Path.Combine(dir.FullName, "src", "Content");
                    if (File.Exists(Path.Combine(candidate, "catalog.json")))
                    {
                        return candidate;
                    }
                    if (File.Exists(Path.Combine(dir.FullName, "catalog.json")) && dir.Name == "Content")
                    {
                        return dir.FullName;
                    }
                    dir = dir.Parent;
                }
            }
            return null;
        }

        // Runs an action at the start of the next frame (async completions use it).
        public static void RunOnNextFrame(Action action)
        {
            s_NextFrame.Add(action);
        }

        // Calls Start on the behaviours not started yet; an object destroyed before its first
        // frame is never started.
        private static void StartNew(MonoBehaviour[] behaviours)
        {
            foreach (MonoBehaviour mb in behaviours)
            {
                if (!mb.m_Started && mb.isActiveAndEnabled && !mb.m_DestroyPending && !mb.m_GameObject.m_DestroyPending)
                {
                    mb.m_Started = true;
                    MessageInvoker.Call(mb, "Start");
                }
            }
        }

        // One frame: pending loads and completions, Start, Update, coroutines, LateUpdate,
        // end-of-frame coroutines, destroys, then the clock advances by FrameStep.
        public static void Frame()
        {
            if (InFrame)
            {
                throw new InvalidOperationException("FrameDriver.Frame() called from inside a frame.");
            }
            try
            {
                Time.s_FrameCount++;
                Phase = FramePhase.Pending;
                Raise(BeforeFrame);
                Action[] pending = s_NextFrame.ToArray();
                s_NextFrame.Clear();
                foreach (Action a in pending)
                {
                    try
                    {
                        a();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                Lifecycle.QueueDueDelayedDestroys();

                Phase = FramePhase.Start;
                MonoBehaviour[] behaviours = Lifecycle.Behaviours.ToArray();
                StartNew(behaviours);

                Phase = FramePhase.Update;
                foreach (MonoBehaviour mb in behaviours)
                {
                    if (mb.m_Started && mb.isActiveAndEnabled)
                    {
                        MessageInvoker.Call(mb, "Update");
                    }
                }

                Phase = FramePhase.Coroutines;
                CoroutineScheduler.Tick(false);

                // Behaviours created during Update start in the same frame, before LateUpdate.
                Phase = FramePhase.Start;
                StartNew(Lifecycle.Behaviours.ToArray());

                Phase = FramePhase.LateUpdate;
                foreach (MonoBehaviour mb in Lifecycle.Behaviours.ToArray())
                {
                    if (mb.m_Started && mb.isActiveAndEnabled)
                    {
                        MessageInvoker.Call(mb, "LateUpdate");
                    }
                }

                Phase = FramePhase.EndOfFrame;
                CoroutineScheduler.Tick(true);

                Phase = FramePhase.Destroy;
                Lifecycle.ProcessPendingDestroys();
                Lifecycle.Behaviours.RemoveAll(b => b.m_Destroyed);
                Raise(AfterFrame);
            }
            finally
            {
                Phase = FramePhase.Idle;
                Time.Advance();
            }
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                Frame();
            }
        }

        // Runs frames until the condition holds (checked before each frame); false if maxFrames ran without it.
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                {
                    return true;
                }
                Frame();
            }
            return condition();
        }

        // Destroys every object (OnDisable/OnDestroy run) and clears PlayerPrefs, scenes, pending loads, the
        // Addressables cache and exception handler, the clock, Application.logMessageReceived and the scene
        // events, then raises Resetting, so that a test starts clean. ContentRoot, PersistentDataPath,
        // Debug.Writer and the BeforeFrame/AfterFrame/Resetting subscriptions are kept.
        public static void Reset()
        {
            if (InFrame)
            {
                throw new InvalidOperationException("FrameDriver.Reset() called from inside a frame.");
            }
            foreach (GameObject go in SceneRegistry.AllObjects())
            {
                if (!go.m_Destroyed && go.transform.m_Parent == null)
                {
                    Lifecycle.DestroyNow(go);
                }
            }
            ContentCatalog.ReleaseAll();
            ResourceManagement.ResourceManager.ExceptionHandler = null;
            Lifecycle.Reset();
            CoroutineScheduler.Reset();
            SceneRegistry.Reset();
            SceneManagement.SceneManager.ResetEvents();
            s_NextFrame.Clear();
            PlayerPrefs.DeleteAll();
            Time.Reset();
            Application.Reset();
            Random.InitState(0);
            QuitRequested = false;
            Action handlers = Resetting;
            if (handlers != null)
            {
                foreach (Action h in handlers.GetInvocationList())
                {
                    try
                    {
                        ((Action)h)();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        private static void Raise(Action handlers)
        {
            if (handlers == null)
            {
                return;
            }
            try
            {
                handlers();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
