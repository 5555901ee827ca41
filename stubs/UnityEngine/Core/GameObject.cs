// Stand-in for Unity's UnityEngine.GameObject (engine stand-in).
using System;
using System.Collections.Generic;
using UnityEngine.CoreInternal;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        private string m_GoName = "";
        private bool m_ActiveSelf = true;
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        // The scene this object belongs to (roots and children alike).
        internal SceneData m_Scene;
        // A prefab asset: kept outside every scene, its behaviours never run.
        internal bool m_IsAsset;
        // The spec this object was built from (prefab assets re-instantiate from it).
        internal Newtonsoft.Json.Linq.JObject m_Spec;

        public GameObject()
            : this("New Game Object")
        {
        }

        public GameObject(string name)
            : this(name, false, null)
        {
        }

        // As in Unity, RectTransform among the components makes the transform a RectTransform.
        public GameObject(string name, params Type[] components)
            : this(name, components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0, null)
        {
            if (components != null)
            {
                foreach (Type t in components)
                {
                    if (t != typeof(RectTransform))
                    {
                        AddComponent(t);
                    }
                }
            }
        }

        internal GameObject(string name, bool rect, SceneData scene)
        {
            m_GoName = name ?? "";
            Transform tr = rect ? new RectTransform() : new Transform();
            tr.m_GameObject = this;
            m_Transform = tr;
            m_Components.Add(tr);
            SceneRegistry.Register(this, scene);
        }

        internal override string GetObjectName()
        {
            return m_GoName;
        }

        internal override void SetObjectName(string value)
        {
            m_GoName = value ?? "";
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed)
                {
                    return false;
                }
                Transform t = m_Transform;
                while (t != null)
                {
                    if (!t.m_GameObject.m_ActiveSelf)
                    {
                        return false;
                    }
                    t = t.m_Parent;
                }
                return true;
            }
        }

        /// <summary>
        /// Any string is accepted and compared as it stands here, while Unity throws a
        /// UnityException when a tag not defined in the project is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        public bool isStatic { get; set; }

        public Scene scene
        {
            get { return SceneRegistry.SceneOf(this); }
        }

        public void SetActive(bool value)
        {
            // A destroyed object ignores SetActive here, and activeInHierarchy reads false for it,
            // where Unity throws a MissingReferenceException on such calls.
            if (m_Destroyed || m_ActiveSelf == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            m_ActiveSelf = value;
            bool nowActive = activeInHierarchy;
            if (wasActive != nowActive)
            {
                Lifecycle.HierarchyActiveChanged(this, nowActive);
            }
        }

        // ---- Components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null)
            {
                throw new ArgumentNullException(nameof(componentType));
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return m_Transform;
            }
            return Lifecycle.AddComponent(this, componentType);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (c is T t && !c.m_Destroyed)
                {
                    return t;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c) && !c.m_Destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in m_Components)
            {
                if (c is T t && !c.m_Destroyed)
                {
                    results.Add(t);
                }
            }
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> list = new List<Component>();
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c) && !c.m_Destroyed)
                {
                    list.Add(c);
                }
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (T t in EnumerateInChildren<T>(includeInactive))
            {
                return t;
            }
            return default(T);
        }

        public Component GetComponentInChildren(Type type)
        {
            return GetComponentInChildren(type, false);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (Component c in EnumerateInChildren<Component>(includeInactive))
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return new List<T>(EnumerateInChildren<T>(includeInactive)).ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            GetComponentsInChildren(false, results);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(EnumerateInChildren<T>(includeInactive));
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            List<Component> list = new List<Component>();
            foreach (Component c in EnumerateInChildren<Component>(includeInactive))
            {
                if (type.IsInstanceOfType(c))
                {
                    list.Add(c);
                }
            }
            return list.ToArray();
        }

        internal IEnumerable<T> EnumerateInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                yield break;
            }
            foreach (Component c in m_Components.ToArray())
            {
                if (c is T t && !c.m_Destroyed)
                {
                    yield return t;
                }
            }
            foreach (Transform child in m_Transform.m_Children.ToArray())
            {
                foreach (T t in child.m_GameObject.EnumerateInChildren<T>(includeInactive))
                {
                    yield return t;
                }
            }
        }

        // ---- Find ----

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            bool isPath = name.IndexOf('/') >= 0;
            foreach (GameObject go in SceneRegistry.AllSceneObjects())
            {
                if (!go.activeInHierarchy || go.m_Transform.m_Parent != null)
                {
                    continue;
                }
                GameObject found = isPath ? FindPath(go, name.TrimStart('/')) : FindByName(go, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static GameObject FindByName(GameObject go, string name)
        {
            if (!go.activeInHierarchy)
            {
                return null;
            }
            if (go.name == name)
            {
                return go;
            }
            foreach (Transform child in go.m_Transform.m_Children)
            {
                GameObject found = FindByName(child.m_GameObject, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static GameObject FindPath(GameObject root, string path)
        {
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            if (root.name != first)
            {
                return null;
            }
            if (slash < 0)
            {
                return root;
            }
            Transform t = root.m_Transform.Find(path.Substring(slash + 1));
            return t != null && t.gameObject.activeInHierarchy ? t.gameObject : null;
        }

        /// <summary>
        /// An undefined tag simply finds nothing and gives null in this stub, unlike Unity, which
        /// throws a UnityException for a tag not defined in the project.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in SceneRegistry.AllSceneObjects())
            {
                if (go.activeInHierarchy && go.tag == tag)
                {
                    return go;
                }
            }
            return null;
        }
    }
}
