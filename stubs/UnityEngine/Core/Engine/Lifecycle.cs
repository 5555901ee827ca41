// Stand-in for Unity's native object life cycle (engine stand-in): Awake/OnEnable/OnDisable/OnDestroy and destruction.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.CoreInternal
{
    internal static class Lifecycle
    {
        // While above zero, AddComponent and SetActive call no messages (objects being built from a spec).
        internal static int SuspendDepth;

        // Every behaviour that has been awoken, in order; the frame driver calls Start/Update/LateUpdate on them.
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();

        private static readonly List<Object> s_PendingDestroy = new List<Object>();
        private static readonly List<KeyValuePair<Object, float>> s_DelayedDestroy = new List<KeyValuePair<Object, float>>();

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (go.m_Destroyed)
            {
                throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            }
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent asking for invalid type " + type.FullName);
                return null;
            }
            foreach (RequireComponent req in type.GetCustomAttributes<RequireComponent>(true))
            {
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (needed != null && !needed.IsAbstract && go.GetComponent(needed) == null)
                    {
                        go.AddComponent(needed);
                    }
                }
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (c is MonoBehaviour mb && SuspendDepth == 0 && !go.m_IsAsset && go.activeInHierarchy)
            {
                Activate(mb);
            }
            return c;
        }

        // Awake (once) and OnEnable (if enabled) for a behaviour whose object is active.
        internal static void Activate(MonoBehaviour mb)
        {
            GameObject go = mb.m_GameObject;
            if (mb.m_Destroyed || go == null || go.m_IsAsset)
            {
                return;
            }
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Behaviours.Add(mb);
                MessageInvoker.Call(mb, "Awake");
            }
            if (mb.m_Destroyed || !go.activeInHierarchy)
            {
                return;
            }
            if (mb.m_Enabled && !mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = true;
                MessageInvoker.Call(mb, "OnEnable");
            }
        }

        internal static void Deactivate(MonoBehaviour mb, bool stopCoroutines)
        {
            if (mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = false;
                MessageInvoker.Call(mb, "OnDisable");
            }
            if (stopCoroutines)
            {
                CoroutineScheduler.StopAll(mb);
            }
        }

        // Awake/OnEnable for every behaviour of an active tree, in hierarchy order.
        internal static void ActivateTree(GameObject go)
        {
            if (go.m_Destroyed || !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    Activate(mb);
                }
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                ActivateTree(child.m_GameObject);
            }
        }

        private static void DeactivateTree(GameObject go, bool isRoot)
        {
            if (!isRoot && !go.activeSelf)
            {
                return;
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    Deactivate(mb, true);
                }
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                DeactivateTree(child.m_GameObject, false);
            }
        }

        internal static void HierarchyActiveChanged(GameObject go, bool nowActive)
        {
            if (SuspendDepth > 0 || go.m_IsAsset)
            {
                return;
            }
            if (nowActive)
            {
                ActivateTree(go);
            }
            else
            {
                DeactivateTree(go, true);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || SuspendDepth > 0 || mb.m_Destroyed || mb.m_GameObject == null || mb.m_GameObject.m_IsAsset)
            {
                return;
            }
            if (!mb.m_Awoken || !mb.m_GameObject.activeInHierarchy)
            {
                return;
            }
            if (mb.m_Enabled)
            {
                Activate(mb);
            }
            else
            {
                Deactivate(mb, false);
            }
        }

        // ---- Destruction ----

        internal static void MarkForDestroy(Object obj)
        {
            if (obj.m_DestroyPending || obj.m_Destroyed)
            {
                return;
            }
            obj.m_DestroyPending = true;
            s_PendingDestroy.Add(obj);
        }

        internal static void DestroyLater(Object obj, float time)
        {
            s_DelayedDestroy.Add(new KeyValuePair<Object, float>(obj, time));
        }

        internal static void QueueDueDelayedDestroys()
        {
            for (int i = s_DelayedDestroy.Count - 1; i >= 0; i--)
            {
                if (s_DelayedDestroy[i].Value <= Time.time)
                {
                    Object obj = s_DelayedDestroy[i].Key;
                    s_DelayedDestroy.RemoveAt(i);
                    MarkForDestroy(obj);
                }
            }
        }

        internal static void ProcessPendingDestroys()
        {
            int guard = 0;
            while (s_PendingDestroy.Count > 0 && guard++ < 100)
            {
                Object[] batch = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (Object obj in batch)
                {
                    DestroyNow(obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                Transform parent = go.transform.m_Parent;
                DestroyTree(go);
                if (parent != null)
                {
                    parent.m_Children.Remove(go.transform);
                }
                SceneRegistry.Unregister(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                if (c.m_GameObject != null)
                {
                    c.m_GameObject.m_Components.Remove(c);
                }
            }
            else
            {
                if (obj is ScriptableObject so)
                {
                    MessageInvoker.Call(so, "OnDisable");
                    MessageInvoker.Call(so, "OnDestroy");
                }
                obj.m_Destroyed = true;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Deactivate(mb, true);
                if (mb.m_Awoken && !mb.m_OnDestroyDue)
                {
                    mb.m_OnDestroyDue = true;
                    MessageInvoker.Call(mb, "OnDestroy");
                }
            }
            c.m_Destroyed = true;
        }

        private static void DestroyTree(GameObject go)
        {
            go.m_DestroyPending = true;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is Transform))
                {
                    DestroyComponent(c);
                }
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                DestroyTree(child.m_GameObject);
            }
            go.transform.m_Destroyed = true;
            go.m_Destroyed = true;
        }

        internal static void Reset()
        {
            Behaviours.Clear();
            s_PendingDestroy.Clear();
            s_DelayedDestroy.Clear();
            SuspendDepth = 0;
        }
    }
}
