// Stand-in for Unity's scene bookkeeping (engine stand-in): which objects live in which loaded scene.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine.CoreInternal
{
    internal sealed class SceneData
    {
        private static int s_NextHandle;

        internal readonly int Handle = ++s_NextHandle;
        internal string Name = "";
        internal string Path = "";
        internal int BuildIndex = -1;
        internal bool IsLoaded;
        internal bool IsAssetContainer;
        internal readonly List<GameObject> Roots = new List<GameObject>();
    }

    internal static class SceneRegistry
    {
        private static readonly List<GameObject> s_All = new List<GameObject>();
        private static readonly Dictionary<int, SceneData> s_Scenes = new Dictionary<int, SceneData>();
        // Loaded scenes in load order (not the DontDestroyOnLoad or asset holders).
        internal static readonly List<SceneData> Loaded = new List<SceneData>();
        internal static SceneData Active;
        internal static SceneData DontDestroy;
        internal static SceneData Assets;

        static SceneRegistry()
        {
            Reset();
        }

        internal static void Reset()
        {
            s_All.Clear();
            s_Scenes.Clear();
            Loaded.Clear();
            DontDestroy = Add(new SceneData { Name = "DontDestroyOnLoad", IsLoaded = true });
            Assets = Add(new SceneData { Name = "", IsAssetContainer = true });
            Active = Add(new SceneData { Name = "", Path = "", IsLoaded = true });
            Loaded.Add(Active);
        }

        internal static SceneData Add(SceneData scene)
        {
            s_Scenes[scene.Handle] = scene;
            return scene;
        }

        internal static SceneData Get(int handle)
        {
            s_Scenes.TryGetValue(handle, out SceneData scene);
            return scene;
        }

        internal static void Register(GameObject go, SceneData scene)
        {
            scene = scene ?? Active;
            go.m_Scene = scene;
            go.m_IsAsset = scene.IsAssetContainer;
            scene.Roots.Add(go);
            s_All.Add(go);
        }

        internal static void Unregister(GameObject go)
        {
            if (go.m_Scene != null)
            {
                go.m_Scene.Roots.Remove(go);
            }
        }

        internal static void RootRemoved(GameObject go)
        {
            go.m_Scene?.Roots.Remove(go);
        }

        internal static void RootAdded(GameObject go)
        {
            if (go.m_Scene != null && !go.m_Scene.Roots.Contains(go))
            {
                go.m_Scene.Roots.Add(go);
            }
        }

        internal static void SetSceneRecursive(GameObject go, SceneData scene)
        {
            go.m_Scene = scene;
            go.m_IsAsset = scene != null && scene.IsAssetContainer;
            foreach (Transform child in go.transform.m_Children)
            {
                SetSceneRecursive(child.m_GameObject, scene);
            }
        }

        internal static void MoveToScene(GameObject root, SceneData scene)
        {
            // A child is left where it is, with no message; Unity warns when DontDestroyOnLoad is
            // given an object that is not a root.
            if (root.transform.m_Parent != null || root.m_Scene == scene)
            {
                return;
            }
            RootRemoved(root);
            SetSceneRecursive(root, scene);
            scene.Roots.Add(root);
        }

        internal static void MoveToDontDestroyOnLoad(GameObject root)
        {
            if (root.m_IsAsset)
            {
                return;
            }
            MoveToScene(root, DontDestroy);
        }

        internal static Scene SceneOf(GameObject go)
        {
            return go.m_Scene == null || go.m_Scene.IsAssetContainer ? default(Scene) : new Scene(go.m_Scene.Handle);
        }

        // Live objects in scenes (prefab assets excluded), in creation order.
        internal static IEnumerable<GameObject> AllSceneObjects()
        {
            s_All.RemoveAll(g => g.m_Destroyed);
            foreach (GameObject go in s_All.ToArray())
            {
                if (!go.m_Destroyed && !go.m_IsAsset)
                {
                    yield return go;
                }
            }
        }

        // Every live object, prefab assets included (for Reset).
        internal static GameObject[] AllObjects()
        {
            s_All.RemoveAll(g => g.m_Destroyed);
            return s_All.ToArray();
        }

        internal static IEnumerable<Object> EnumerateSceneObjects(Type type, bool includeInactive)
        {
            bool wantGameObject = type.IsAssignableFrom(typeof(GameObject));
            foreach (GameObject go in AllSceneObjects())
            {
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                if (wantGameObject)
                {
                    yield return go;
                }
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (!c.m_Destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }
    }
}
