// Stand-in for Unity's built player data (engine stand-in): reads src/Content/catalog.json, its scenes and assets.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine.CoreInternal
{
    internal static class ContentCatalog
    {
        private static JObject s_Catalog;
        private static string s_LoadedFrom;
        private static readonly Dictionary<string, object> s_Assets = new Dictionary<string, object>();

        internal static void Clear()
        {
            s_Catalog = null;
            s_LoadedFrom = null;
            s_Assets.Clear();
        }

        private static JObject Catalog
        {
            get
            {
                string root = FrameDriver.ContentRoot;
                if (s_Catalog != null && s_LoadedFrom == root)
                {
                    return s_Catalog;
                }
                s_Assets.Clear();
                s_LoadedFrom = root;
                if (root == null)
                {
                    Debug.LogError("FrameDriver.ContentRoot is not set and no src/Content/catalog.json was found.");
                    s_Catalog = new JObject();
                    return s_Catalog;
                }
                string path = Path.Combine(root, "catalog.json");
                try
                {
                    s_Catalog = JObject.Parse(File.ReadAllText(path));
                }
                catch (Exception e)
                {
                    Debug.LogError("Cannot read " + path + ": " + e.Message);
                    s_Catalog = new JObject();
                }
                return s_Catalog;
            }
        }

        internal static IList<string> SceneNames
        {
            get
            {
                List<string> names = new List<string>();
                if (Catalog["scenes"] is JArray scenes)
                {
                    foreach (JToken t in scenes)
                    {
                        names.Add((string)t);
                    }
                }
                return names;
            }
        }

        internal static JObject Entries => Catalog["entries"] as JObject ?? new JObject();

        // The "hosts" map that UnityWebRequest uses to point named hosts at this machine.
        internal static JObject Hosts => Catalog["hosts"] as JObject ?? new JObject();

        internal static JObject GetEntry(string key)
        {
            return key != null ? Entries[key] as JObject : null;
        }

        internal static IEnumerable<string> Labels(JObject entry)
        {
            if (entry["labels"] is JArray labels)
            {
                foreach (JToken t in labels)
                {
                    yield return (string)t;
                }
            }
        }

        internal static string EntryType(JObject entry)
        {
            return (string)entry["type"] ?? "";
        }

        internal static string FullPath(string relative)
        {
            return Path.Combine(FrameDriver.ContentRoot ?? "", relative.Replace('/', Path.DirectorySeparatorChar));
        }

        // Scene file of a build scene (by name) or of a "Scene" catalog entry.
        internal static string ScenePath(string sceneName)
        {
            return FullPath("Scenes/" + sceneName + ".json");
        }

        internal static JArray ReadSceneObjects(string fullPath)
        {
            JObject scene = JObject.Parse(File.ReadAllText(fullPath));
            return scene["objects"] as JArray ?? new JArray();
        }

        // Loads (once, then cached) the asset under a catalog key. Null with an error text when it cannot.
        internal static object LoadAsset(string key, Type requested, out string error)
        {
            error = null;
            if (s_Assets.TryGetValue(key, out object cached) && !(cached is Object o && o.m_Destroyed))
            {
                return cached;
            }
            JObject entry = GetEntry(key);
            if (entry == null)
            {
                error = "no catalog entry '" + key + "'";
                return null;
            }
            object asset;
            try
            {
                asset = Build(key, entry, requested, out error);
            }
            catch (Exception e)
            {
                error = e.GetType().Name + ": " + e.Message;
                return null;
            }
            if (asset != null)
            {
                s_Assets[key] = asset;
            }
            return asset;
        }

        private static string AssetName(string key, JObject entry)
        {
            string file = (string)entry["file"];
            string source = file ?? key;
            int slash = Math.Max(source.LastIndexOf('/'), source.LastIndexOf('\\'));
            string last = slash >= 0 ? source.Substring(slash + 1) : source;
            return file != null ? Path.GetFileNameWithoutExtension(last) : last;
        }

        private static object Build(string key, JObject entry, Type requested, out string error)
        {
            error = null;
            string type = EntryType(entry);
            string file = (string)entry["file"];
            switch (type)
            {
                case "Scene":
                    error = "'" + key + "' is a scene, not an asset";
                    return null;
                case "GameObject":
                {
                    if (!(entry["object"] is JObject spec))
                    {
                        error = "prefab '" + key + "' has no \"object\"";
                        return null;
                    }
                    return SpecLoader.BuildTree(spec, SceneRegistry.Assets, null, "catalog entry '" + key + "'");
                }
                case "TextAsset":
                {
                    TextAsset text = new TextAsset(File.ReadAllBytes(FullPath(file)));
                    text.name = AssetName(key, entry);
                    return text;
                }
                case "Sprite":
                case "Texture2D":
                case "Texture":
                {
                    Texture2D texture = new Texture2D(0, 0);
                    if (file != null && File.Exists(FullPath(file)))
                    {
                        texture.LoadImage(File.ReadAllBytes(FullPath(file)));
                    }
                    texture.name = AssetName(key, entry);
                    // A texture entry is handed back as a Sprite whenever a Sprite type is
                    // requested, built from the whole texture with a centred pivot; in Unity a
                    // Sprite loads from a texture only if it was imported as a sprite.
                    if (type != "Sprite" && (requested == null || !typeof(Sprite).IsAssignableFrom(requested)))
                    {
                        return texture;
                    }
                    Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    sprite.name = texture.name;
                    return sprite;
                }
            }
            Type assetType = TypeFinder.Find(type);
            if (assetType == null)
            {
                error = "asset type '" + type + "' of '" + key + "' not found";
                return null;
            }
            object asset;
            if (typeof(ScriptableObject).IsAssignableFrom(assetType))
            {
                ScriptableObject so = ScriptableObject.CreateUninitialized(assetType);
                so.name = AssetName(key, entry);
                SpecLoader.FillAsset(so, entry["fields"] as JObject, "catalog entry '" + key + "'");
                ScriptableObject.Awaken(so);
                return so;
            }
            if (typeof(Component).IsAssignableFrom(assetType))
            {
                error = "'" + key + "' names a component type; use a GameObject entry";
                return null;
            }
            asset = Activator.CreateInstance(assetType, true);
            if (asset is Object uo)
            {
                uo.name = AssetName(key, entry);
            }
            SpecLoader.FillAsset(asset, entry["fields"] as JObject, "catalog entry '" + key + "'");
            return asset;
        }

        // Keys of entries that carry the label or are the key (for label/key lookups).
        internal static List<string> KeysFor(object key)
        {
            List<string> keys = new List<string>();
            string k = key as string ?? key?.ToString();
            if (k == null)
            {
                return keys;
            }
            foreach (JProperty p in Entries.Properties())
            {
                if (p.Name == k)
                {
                    keys.Add(p.Name);
                    continue;
                }
                if (p.Value is JObject entry)
                {
                    foreach (string label in Labels(entry))
                    {
                        if (label == k)
                        {
                            keys.Add(p.Name);
                            break;
                        }
                    }
                }
            }
            return keys;
        }

        internal static void Forget(object asset)
        {
            foreach (KeyValuePair<string, object> pair in new List<KeyValuePair<string, object>>(s_Assets))
            {
                if (ReferenceEquals(pair.Value, asset))
                {
                    s_Assets.Remove(pair.Key);
                }
            }
        }

        internal static void ReleaseAll()
        {
            s_Assets.Clear();
            s_Catalog = null;
            s_LoadedFrom = null;
        }
    }
}
