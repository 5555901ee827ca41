// Stand-in for Unity's Addressables (UnityEngine.AddressableAssets) (engine stand-in): assets, prefabs, scenes and labels from src/Content/catalog.json.
// Every handle completes at the start of the next frame of the frame driver (FrameDriver.Frame), before Start and Update.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.CoreInternal;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.Exceptions;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using UnityEngine.AddressableAssets.ResourceLocators;

namespace UnityEngine.AddressableAssets
{
    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key)
            : this(key, typeof(object))
        {
        }

        public InvalidKeyException(object key, Type type)
            : base("Exception of type 'UnityEngine.AddressableAssets.InvalidKeyException' was thrown. No Location found for Key=" + key + ", Type=" + type)
        {
            Key = key;
            Type = type;
        }

        public object Key { get; }

        public Type Type { get; }
    }

    public static class Addressables
    {
        public enum MergeMode
        {
            None = 0,
            UseFirst = 0,
            Union = 1,
            Intersection = 2
        }

        // ---- Initialization and catalogs (the catalog is local; nothing to update) ----

        public static AsyncOperationHandle<IResourceLocator> InitializeAsync()
        {
            return Start<IResourceLocator>("InitializeAsync", op => op.Succeed(new CatalogLocator()), false);
        }

        public static AsyncOperationHandle<List<string>> CheckForCatalogUpdates(bool autoReleaseHandle = true)
        {
            // This stub always succeeds with an empty list, unlike Unity, which compares the
            // remote catalogs with the loaded ones and lists the catalogs that changed.
            return Start<List<string>>("CheckForCatalogUpdates", op => op.Succeed(new List<string>()), autoReleaseHandle);
        }

        public static AsyncOperationHandle<List<IResourceLocator>> UpdateCatalogs(IEnumerable<string> catalogs = null, bool autoReleaseHandle = true)
        {
            // The catalogs argument is ignored here, and the result is always one new locator over
            // the local catalog, while Unity reloads each named catalog that has an update.
            return Start<List<IResourceLocator>>("UpdateCatalogs", op => op.Succeed(new List<IResourceLocator> { new CatalogLocator() }), autoReleaseHandle);
        }

        // ---- Locations ----

        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type = null)
        {
            return LoadResourceLocationsAsync(new[] { key }, MergeMode.Union, type);
        }

        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(IEnumerable keys, MergeMode mode, Type type = null)
        {
            List<object> keyList = new List<object>();
            foreach (object k in keys)
            {
                keyList.Add(k);
            }
            return Start<IList<IResourceLocation>>("LoadResourceLocationsAsync", op => op.Succeed(Locate(keyList, mode, type)), false);
        }

        // ---- Downloads (everything is local: size 0, done at once) ----

        public static AsyncOperationHandle<long> GetDownloadSizeAsync(object key)
        {
            return GetDownloadSizeAsync(new[] { key });
        }

        public static AsyncOperationHandle<long> GetDownloadSizeAsync(IEnumerable keys)
        {
            List<object> keyList = new List<object>();
            foreach (object k in keys)
            {
                keyList.Add(k);
            }
            // For keys it can find, this stub always reports 0 bytes, unlike Unity, which adds up
            // the sizes of the remote bundles not yet in the cache.
            return Start<long>("GetDownloadSizeAsync", op =>
            {
                foreach (object k in keyList)
                {
                    if (!(k is IResourceLocation) && ContentCatalog.KeysFor(k).Count == 0)
                    {
                        op.Fail(new InvalidKeyException(k));
                        return;
                    }
                }
                op.Succeed(0L);
            }, false);
        }

        public static AsyncOperationHandle DownloadDependenciesAsync(object key, bool autoReleaseHandle = false)
        {
            return DownloadDependenciesAsync(new[] { key }, MergeMode.Union, autoReleaseHandle);
        }

        public static AsyncOperationHandle DownloadDependenciesAsync(IList<IResourceLocation> locations, bool autoReleaseHandle = false)
        {
            // The locations are ignored, and nothing is fetched in this stub, while Unity
            // downloads the bundles that those locations depend on.
            return Start<object>("DownloadDependenciesAsync", op => op.Succeed(null), autoReleaseHandle);
        }

        public static AsyncOperationHandle DownloadDependenciesAsync(IEnumerable keys, MergeMode mode, bool autoReleaseHandle = false)
        {
            List<object> keyList = new List<object>();
            foreach (object k in keys)
            {
                keyList.Add(k);
            }
            return Start<object>("DownloadDependenciesAsync", op =>
            {
                if (Locate(keyList, mode, null).Count == 0)
                {
                    op.Fail(new InvalidKeyException(keyList.Count > 0 ? keyList[0] : null));
                    return;
                }
                // Known keys succeed here without fetching anything, whereas Unity downloads the
                // remote bundles their locations need.
                op.Succeed(null);
            }, autoReleaseHandle);
        }

        // ---- Assets ----

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            return Start<TObject>("LoadAssetAsync(" + KeyText(key) + ")", op => op.Succeed(LoadOrThrow(key, typeof(TObject))), false);
        }

        public static void Release<TObject>(TObject obj)
        {
            // Only instantiated GameObjects are destroyed in this stub, and loaded assets and
            // other objects are ignored, whereas Unity lowers the reference count of the load that
            // returned the asset.
            if (obj is GameObject go && go.m_IsAsset == false)
            {
                ReleaseInstance(go);
            }
        }

        public static void Release(AsyncOperationHandle handle)
        {
            handle.Release();
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            handle.Release();
        }

        // ---- Instances ----

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            // trackHandle is ignored in this stub, while Unity uses it to tie the instance to its
            // handle for ReleaseInstance.
            return StartInstantiate(key, prefab => Object.Instantiate(prefab, parent, instantiateInWorldSpace));
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Vector3 position, Quaternion rotation, Transform parent = null, bool trackHandle = true)
        {
            return StartInstantiate(key, prefab => Object.Instantiate(prefab, position, rotation, parent));
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(IResourceLocation location, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            return InstantiateAsync((object)location, parent, instantiateInWorldSpace, trackHandle);
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(IResourceLocation location, Vector3 position, Quaternion rotation, Transform parent = null, bool trackHandle = true)
        {
            return InstantiateAsync((object)location, position, rotation, parent, trackHandle);
        }

        public static bool ReleaseInstance(GameObject instance)
        {
            if (instance == null)
            {
                return false;
            }
            Object.Destroy(instance);
            return true;
        }

        private static AsyncOperationHandle<GameObject> StartInstantiate(object key, Func<GameObject, GameObject> instantiate)
        {
            AsyncOp op = new AsyncOp("InstantiateAsync(" + KeyText(key) + ")");
            FrameDriver.RunOnNextFrame(() => Run(op, () =>
            {
                GameObject prefab = (GameObject)LoadOrThrow(key, typeof(GameObject));
                GameObject instance = instantiate(prefab);
                op.OnRelease = () => Object.Destroy(instance);
                op.Succeed(instance);
            }));
            return new AsyncOperationHandle<GameObject>(op);
        }

        // ---- Scenes ----

        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode mode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
        {
            // activateOnLoad and priority are ignored in this stub, unlike Unity, where
            // activateOnLoad set to false leaves the scene waiting for
            // SceneInstance.ActivateAsync.
            return Start<SceneInstance>("LoadSceneAsync(" + KeyText(key) + ")", op =>
            {
                string k = KeyText(key);
                Newtonsoft.Json.Linq.JObject entry = ContentCatalog.GetEntry(k);
                if (entry == null || ContentCatalog.EntryType(entry) != "Scene")
                {
                    throw new InvalidKeyException(key, typeof(SceneInstance));
                }
                string file = (string)entry["scene"] ?? "Scenes/" + k + ".json";
                string name = System.IO.Path.GetFileNameWithoutExtension(file);
                int buildIndex = ContentCatalog.SceneNames.IndexOf(name);
                Scene scene = SceneManager.LoadFromFile(name, buildIndex, ContentCatalog.FullPath(file), mode);
                op.Succeed(new SceneInstance(scene));
            }, false);
        }

        // ---- Logging ----

        public static void LogException(AsyncOperationHandle op, Exception ex)
        {
            Debug.LogException(ex);
        }

        // ---- Internals ----

        private static string KeyText(object key)
        {
            if (key is IResourceLocation location)
            {
                return location.PrimaryKey;
            }
            return key?.ToString();
        }

        private static AsyncOperationHandle<T> Start<T>(string name, Action<AsyncOp> work, bool autoRelease)
        {
            AsyncOp op = new AsyncOp(name);
            op.AutoRelease = autoRelease;
            FrameDriver.RunOnNextFrame(() => Run(op, () => work(op)));
            return new AsyncOperationHandle<T>(op);
        }

        private static void Run(AsyncOp op, Action work)
        {
            try
            {
                work();
            }
            catch (Exception e)
            {
                if (!op.IsDone)
                {
                    op.Fail(e);
                }
                Action<AsyncOperationHandle, Exception> handler = ResourceManager.ExceptionHandler;
                AsyncOperationHandle handle = new AsyncOperationHandle(op, op.Version);
                if (handler != null)
                {
                    handler(handle, e);
                }
                else
                {
                    LogException(handle, e);
                }
            }
        }

        private static object LoadOrThrow(object key, Type type)
        {
            string k = KeyText(key);
            if (k == null || ContentCatalog.GetEntry(k) == null)
            {
                throw new InvalidKeyException(key, type);
            }
            object asset = ContentCatalog.LoadAsset(k, type, out string error);
            if (asset == null)
            {
                throw new OperationException("Addressables could not load '" + k + "': " + error);
            }
            if (type != null && type != typeof(object) && !type.IsInstanceOfType(asset))
            {
                if (asset is GameObject go && typeof(Component).IsAssignableFrom(type) && go.GetComponent(type) != null)
                {
                    return go.GetComponent(type);
                }
                throw new InvalidKeyException(key, type);
            }
            return asset;
        }

        private static IList<IResourceLocation> Locate(List<object> keys, MergeMode mode, Type type)
        {
            List<string> result = null;
            foreach (object key in keys)
            {
                List<string> found = key is IResourceLocation loc ? new List<string> { loc.PrimaryKey } : ContentCatalog.KeysFor(key);
                if (result == null)
                {
                    result = found;
                    if (mode == MergeMode.UseFirst)
                    {
                        break;
                    }
                }
                else if (mode == MergeMode.Union)
                {
                    foreach (string f in found)
                    {
                        if (!result.Contains(f))
                        {
                            result.Add(f);
                        }
                    }
                }
                else
                {
                    result = result.FindAll(found.Contains);
                }
            }
            List<IResourceLocation> locations = new List<IResourceLocation>();
            foreach (string k in result ?? new List<string>())
            {
                Newtonsoft.Json.Linq.JObject entry = ContentCatalog.GetEntry(k);
                if (entry == null)
                {
                    continue;
                }
                string entryType = ContentCatalog.EntryType(entry);
                Type resourceType = ResourceTypeOf(entryType);
                if (type != null && type != typeof(object) && resourceType != null && !type.IsAssignableFrom(resourceType)
                    && !(resourceType == typeof(GameObject) && typeof(Component).IsAssignableFrom(type)))
                {
                    continue;
                }
                string id = (string)entry["file"] ?? (string)entry["scene"] ?? k;
                locations.Add(new ResourceLocationBase(k, id, entryType, resourceType));
            }
            return locations;
        }

        private static Type ResourceTypeOf(string entryType)
        {
            switch (entryType)
            {
                case "Scene":
                    return typeof(SceneInstance);
                case "GameObject":
                    return typeof(GameObject);
                case "TextAsset":
                    return typeof(TextAsset);
                case "Sprite":
                    return typeof(Sprite);
                case "Texture2D":
                    return typeof(Texture2D);
                default:
                    return TypeFinder.Find(entryType);
            }
        }

        private sealed class CatalogLocator : IResourceLocator
        {
            public string LocatorId => "AddressablesMainContentCatalog";

            public IEnumerable<object> Keys
            {
                get
                {
                    foreach (Newtonsoft.Json.Linq.JProperty p in ContentCatalog.Entries.Properties())
                    {
                        yield return p.Name;
                    }
                }
            }

            public bool Locate(object key, Type type, out IList<IResourceLocation> locations)
            {
                locations = Addressables.Locate(new List<object> { key }, MergeMode.Union, type);
                return locations.Count > 0;
            }
        }
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        string LocatorId { get; }

        IEnumerable<object> Keys { get; }

        bool Locate(object key, Type type, out IList<IResourceLocation> locations);
    }
}
