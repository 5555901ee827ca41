// Stand-in for Unity's UnityEngine.SceneManagement.SceneManager (engine stand-in): loads scenes from src/Content/Scenes.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.CoreInternal;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static event Action<Scene> sceneUnloaded;

        public static Scene GetActiveScene()
        {
            return new Scene(SceneRegistry.Active.Handle);
        }

        // Inside a frame the load happens at the start of the next frame (as in Unity); between frames at once.
        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            QueueOrRun(ResolveByName(sceneName), mode, null);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            QueueOrRun(ResolveByIndex(sceneBuildIndex), mode, null);
        }

        // The returned operation completes at the start of the next frame (or later, while allowSceneActivation is false).
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return StartAsync(ResolveByName(sceneName), mode);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            return StartAsync(ResolveByIndex(sceneBuildIndex), mode);
        }

        // A scene to load: its name, build index and file.
        internal sealed class SceneRef
        {
            public string Name;
            public int BuildIndex = -1;
            public string File;
        }

        private static SceneRef ResolveByName(string sceneName)
        {
            IList<string> names = ContentCatalog.SceneNames;
            // Only the last path segment, without .unity, is matched, so a full path picks the
            // first catalog scene with that short name, while Unity can match the whole path.
            string shortName = sceneName;
            int slash = shortName.LastIndexOf('/');
            if (slash >= 0)
            {
                shortName = shortName.Substring(slash + 1);
            }
            if (shortName.EndsWith(".unity", StringComparison.OrdinalIgnoreCase))
            {
                shortName = shortName.Substring(0, shortName.Length - 6);
            }
            int index = names.IndexOf(shortName);
            if (index < 0)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings (src/Content/catalog.json \"scenes\").");
                return null;
            }
            return new SceneRef { Name = shortName, BuildIndex = index, File = ContentCatalog.ScenePath(shortName) };
        }

        private static SceneRef ResolveByIndex(int index)
        {
            IList<string> names = ContentCatalog.SceneNames;
            if (index < 0 || index >= names.Count)
            {
                Debug.LogError("Cannot load scene: Invalid scene with build index " + index);
                return null;
            }
            return new SceneRef { Name = names[index], BuildIndex = index, File = ContentCatalog.ScenePath(names[index]) };
        }

        private static void QueueOrRun(SceneRef scene, LoadSceneMode mode, AsyncOperation op)
        {
            if (scene == null)
            {
                return;
            }
            if (FrameDriver.InFrame)
            {
                FrameDriver.RunOnNextFrame(() => Load(scene, mode));
            }
            else
            {
                Load(scene, mode);
            }
        }

        private static AsyncOperation StartAsync(SceneRef scene, LoadSceneMode mode)
        {
            if (scene == null)
            {
                return null;
            }
            AsyncOperation op = new AsyncOperation();
            ScheduleAsync(op, () => Load(scene, mode));
            return op;
        }

        // Runs the load at the start of the next frame once activation is allowed, then completes the operation.
        internal static void ScheduleAsync(AsyncOperation op, Action load)
        {
            FrameDriver.RunOnNextFrame(() =>
            {
                if (op.allowSceneActivation)
                {
                    load();
                    op.Complete();
                    return;
                }
                // Progress is set to 0.9 only when activation is held back, while Unity raises it
                // in steps during the load.
                op.progress = 0.9f;
                op.m_OnActivationAllowed = () => ScheduleAsync(op, load);
            });
        }

        internal static Scene Load(SceneRef scene, LoadSceneMode mode)
        {
            return LoadFromFile(scene.Name, scene.BuildIndex, scene.File, mode);
        }

        internal static Scene LoadFromFile(string name, int buildIndex, string file, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData old in SceneRegistry.Loaded.ToArray())
                {
                    Unload(old);
                }
            }
            // The path is always built as Assets/Scenes/<name>.unity, whatever folder the scene
            // file is in, while Unity reports the scene's real asset path.
            SceneData data = SceneRegistry.Add(new SceneData { Name = name, BuildIndex = buildIndex, Path = "Assets/Scenes/" + name + ".unity", IsLoaded = true });
            SceneRegistry.Loaded.Add(data);
            if (mode == LoadSceneMode.Single || SceneRegistry.Active == null || !SceneRegistry.Active.IsLoaded)
            {
                SceneRegistry.Active = data;
            }
            List<GameObject> roots = new List<GameObject>();
            if (File.Exists(file))
            {
                try
                {
                    roots = SpecLoader.BuildScene(ContentCatalog.ReadSceneObjects(file), data, "scene '" + name + "'");
                }
                catch (Exception e)
                {
                    Debug.LogError("Scene '" + name + "' (" + file + "): " + e.GetType().Name + ": " + e.Message);
                }
            }
            else
            {
                Debug.LogError("Scene file not found: " + file);
            }
            foreach (GameObject root in roots)
            {
                Lifecycle.ActivateTree(root);
            }
            Scene result = new Scene(data.Handle);
            Action<Scene, LoadSceneMode> handlers = sceneLoaded;
            if (handlers != null)
            {
                foreach (Delegate d in handlers.GetInvocationList())
                {
                    try
                    {
                        ((Action<Scene, LoadSceneMode>)d)(result, mode);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            return result;
        }

        internal static void Unload(SceneData data)
        {
            foreach (GameObject root in data.Roots.ToArray())
            {
                Lifecycle.DestroyNow(root);
            }
            data.Roots.Clear();
            data.IsLoaded = false;
            SceneRegistry.Loaded.Remove(data);
            if (SceneRegistry.Active == data)
            {
                SceneRegistry.Active = SceneRegistry.Loaded.Count > 0 ? SceneRegistry.Loaded[0] : data;
            }
            Action<Scene> handlers = sceneUnloaded;
            if (handlers != null)
            {
                try
                {
                    handlers(new Scene(data.Handle));
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void ResetEvents()
        {
            sceneLoaded = null;
            sceneUnloaded = null;
        }
    }
}
