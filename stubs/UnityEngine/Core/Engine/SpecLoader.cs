// Stand-in for Unity's scene and prefab deserialization (engine stand-in): builds objects from the ObjectSpecs in src/Content.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine.CoreInternal
{
    internal static class SpecLoader
    {
        private sealed class Pending
        {
            public object Target;
            public JObject Fields;
            public string Where;
        }

        // One build: the roots whose paths {"ref": "..."} resolve against, and the members still to fill.
        private sealed class BuildContext
        {
            public readonly List<GameObject> Roots = new List<GameObject>();
            public readonly List<Pending> Fills = new List<Pending>();
            public string Source;
        }

        // Builds a scene's objects into the given scene (no messages yet); returns the roots.
        internal static List<GameObject> BuildScene(JArray objects, SceneData scene, string source)
        {
            BuildContext ctx = new BuildContext { Source = source };
            Lifecycle.SuspendDepth++;
            try
            {
                if (objects != null)
                {
                    foreach (JToken token in objects)
                    {
                        if (token is JObject spec)
                        {
                            ctx.Roots.Add(BuildObject(spec, scene, null, ctx));
                        }
                    }
                }
                FillAll(ctx);
            }
            finally
            {
                Lifecycle.SuspendDepth--;
            }
            return ctx.Roots;
        }

        // Builds one object tree (a prefab); asset trees stay outside every scene and never run.
        internal static GameObject BuildTree(JObject spec, SceneData scene, Transform parent, string source)
        {
            BuildContext ctx = new BuildContext { Source = source };
            GameObject root;
            Lifecycle.SuspendDepth++;
            try
            {
                root = BuildObject(spec, scene, null, ctx);
                root.m_Spec = spec;
                ctx.Roots.Add(root);
                if (parent != null)
                {
                    root.transform.SetParent(parent, false);
                }
                FillAll(ctx);
            }
            finally
            {
                Lifecycle.SuspendDepth--;
            }
            return root;
        }

        private static GameObject BuildObject(JObject spec, SceneData scene, Transform parent, BuildContext ctx)
        {
            string name = (string)spec["name"] ?? "GameObject";
            bool rect = spec["rect"] != null && spec["rect"].Type == JTokenType.Boolean && (bool)spec["rect"];
            GameObject go = new GameObject(name, rect, scene);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            if (spec["tag"] != null)
            {
                go.tag = (string)spec["tag"];
            }
            if (spec["components"] is JArray components)
            {
                foreach (JToken token in components)
                {
                    if (!(token is JObject cspec))
                    {
                        continue;
                    }
                    string typeName = (string)cspec["type"];
                    Component c = AddComponentFromSpec(go, typeName, ctx);
                    if (c == null)
                    {
                        continue;
                    }
                    if (c is Behaviour b && cspec["enabled"] != null && cspec["enabled"].Type == JTokenType.Boolean)
                    {
                        b.m_Enabled = (bool)cspec["enabled"];
                    }
                    if (cspec["fields"] is JObject fields)
                    {
                        ctx.Fills.Add(new Pending { Target = c, Fields = fields, Where = ctx.Source + ": " + name + "/" + typeName });
                    }
                }
            }
            if (spec["children"] is JArray children)
            {
                foreach (JToken token in children)
                {
                    if (token is JObject child)
                    {
                        BuildObject(child, scene, go.transform, ctx);
                    }
                }
            }
            if (spec["active"] != null && spec["active"].Type == JTokenType.Boolean && !(bool)spec["active"])
            {
                go.SetActive(false);
            }
            return go;
        }

        private static Component AddComponentFromSpec(GameObject go, string typeName, BuildContext ctx)
        {
            if (typeName == "Transform" || typeName == "UnityEngine.Transform" || typeName == "RectTransform" || typeName == "UnityEngine.RectTransform")
            {
                return go.transform;
            }
            Type type = TypeFinder.Find(typeName, typeof(Component));
            if (type == null || !typeof(Component).IsAssignableFrom(type))
            {
                // An unknown type is logged and skipped, leaving no component in its place,
                // whereas Unity keeps a missing-script entry on the object.
                Debug.LogError(ctx.Source + ": component type '" + typeName + "' not found (object '" + go.name + "').");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return go.transform;
            }
            // A component that [RequireComponent] already added is reused rather than doubled.
            Component existing = go.GetComponent(type);
            // An existing component of the exact type is returned, so two entries of one type in a
            // spec both fill the same component, unlike Unity, which allows several components of
            // one type unless the class has [DisallowMultipleComponent].
            if (existing != null && existing.GetType() == type)
            {
                return existing;
            }
            try
            {
                return go.AddComponent(type);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        private static void FillAll(BuildContext ctx)
        {
            JsonSerializer serializer = CreateSerializer(ctx);
            foreach (Pending p in ctx.Fills)
            {
                Fill(p.Target, p.Fields, serializer, p.Where);
            }
        }

        // Fills an asset (ScriptableObject or plain object) from a catalog entry's "fields".
        internal static void FillAsset(object target, JObject fields, string where)
        {
            if (fields == null)
            {
                return;
            }
            BuildContext ctx = new BuildContext { Source = where };
            Lifecycle.SuspendDepth++;
            try
            {
                Fill(target, fields, CreateSerializer(ctx), where);
            }
            finally
            {
                Lifecycle.SuspendDepth--;
            }
        }

        private static JsonSerializer CreateSerializer(BuildContext ctx)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                ContractResolver = SerializedFieldsResolver.Instance,
                ObjectCreationHandling = ObjectCreationHandling.Replace
            };
            settings.Converters.Add(new ObjectReferenceConverter(ctx));
            return JsonSerializer.Create(settings);
        }

        private static void Fill(object target, JObject fields, JsonSerializer serializer, string where)
        {
            Type type = target.GetType();
            foreach (JProperty prop in fields.Properties())
            {
                MemberInfo member = FindMember(type, prop.Name);
                if (member == null)
                {
                    // A key with no matching member is logged as an error, whereas Unity drops
                    // serialized data for unknown fields without a message.
                    Debug.LogError(where + ": no field or settable property '" + prop.Name + "' on " + type.FullName);
                    continue;
                }
                try
                {
                    if (member is FieldInfo fi)
                    {
                        fi.SetValue(target, prop.Value.ToObject(fi.FieldType, serializer));
                    }
                    else if (member is PropertyInfo pi)
                    {
                        pi.SetValue(target, prop.Value.ToObject(pi.PropertyType, serializer));
                    }
                }
                catch (Exception e)
                {
                    Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    Debug.LogError(where + ": cannot set '" + prop.Name + "': " + inner.GetType().Name + ": " + inner.Message);
                }
            }
        }

        private static MemberInfo FindMember(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                FieldInfo fi = t.GetField(name, flags);
                // Internal and protected fields are accepted here, and writable properties just
                // below are too, unlike Unity's serializer, which fills only public and
                // [SerializeField] instance fields and never properties.
                if (fi != null && !fi.IsInitOnly && (fi.IsPublic || fi.IsDefined(typeof(SerializeField), true) || fi.IsAssembly || fi.IsFamily))
                {
                    return fi;
                }
                PropertyInfo pi = t.GetProperty(name, flags);
                if (pi != null && pi.CanWrite && pi.GetIndexParameters().Length == 0)
                {
                    return pi;
                }
            }
            // Serialized names are often the private "m_Name"/"_name" behind a property.
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                // Unity has no such automatic aliasing: here a key "speed" with no member of that
                // name also fills a field "m_speed", "_speed" or "m_Speed", tried in that order.
                foreach (string alt in new[] { "m_" + name, "_" + name, "m_" + Capitalize(name) })
                {
                    FieldInfo fi = t.GetField(alt, flags);
                    if (fi != null && !fi.IsInitOnly)
                    {
                        return fi;
                    }
                }
            }
            return null;
        }

        private static string Capitalize(string s)
        {
            return s.Length == 0 ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);
        }

        private static GameObject ResolvePath(BuildContext ctx, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            path = path.Trim('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            string rest = slash < 0 ? null : path.Substring(slash + 1);
            // References resolve by name, so when two roots or two children share a name the first
            // match wins, while Unity's serialized references point at one object and cannot be
            // ambiguous.
            foreach (GameObject root in ctx.Roots)
            {
                if (root.name != first)
                {
                    continue;
                }
                if (rest == null)
                {
                    return root;
                }
                Transform t = root.transform.Find(rest);
                if (t != null)
                {
                    return t.gameObject;
                }
            }
            // Inside a prefab the root's name may be left out.
            foreach (GameObject root in ctx.Roots)
            {
                Transform t = root.transform.Find(path);
                if (t != null)
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        // {"ref": "Root/Child"} and {"asset": "key"} for members of UnityEngine.Object types.
        private sealed class ObjectReferenceConverter : JsonConverter
        {
            private readonly BuildContext m_Context;

            public ObjectReferenceConverter(BuildContext context)
            {
                m_Context = context;
            }

            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType)
            {
                return typeof(Object).IsAssignableFrom(objectType);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JToken token = JToken.Load(reader);
                if (token.Type == JTokenType.Null)
                {
                    return null;
                }
                if (token is JObject obj)
                {
                    if (obj["ref"] != null)
                    {
                        string path = (string)obj["ref"];
                        GameObject go = ResolvePath(m_Context, path);
                        if (go == null)
                        {
                            Debug.LogError(m_Context.Source + ": {\"ref\": \"" + path + "\"} not found.");
                            return null;
                        }
                        return Adapt(go, objectType, path);
                    }
                    if (obj["asset"] != null)
                    {
                        string key = (string)obj["asset"];
                        object asset = ContentCatalog.LoadAsset(key, objectType, out string error);
                        if (asset == null)
                        {
                            Debug.LogError(m_Context.Source + ": {\"asset\": \"" + key + "\"}: " + error);
                            return null;
                        }
                        return Adapt(asset, objectType, key);
                    }
                }
                Debug.LogError(m_Context.Source + ": a " + objectType.Name + " member needs {\"ref\": ...} or {\"asset\": ...}, got " + token.ToString(Formatting.None));
                return null;
            }

            private object Adapt(object value, Type objectType, string what)
            {
                if (objectType.IsInstanceOfType(value))
                {
                    return value;
                }
                if (value is GameObject go && typeof(Component).IsAssignableFrom(objectType))
                {
                    Component c = go.GetComponent(objectType);
                    if (c == null)
                    {
                        Debug.LogError(m_Context.Source + ": '" + what + "' has no " + objectType.Name + ".");
                    }
                    return c;
                }
                if (value is Component comp && objectType == typeof(GameObject))
                {
                    return comp.gameObject;
                }
                Debug.LogError(m_Context.Source + ": '" + what + "' is a " + value.GetType().Name + ", not a " + objectType.Name + ".");
                return null;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }

        // Newtonsoft contract that also sees [SerializeField] private fields of plain serializable classes.
        private sealed class SerializedFieldsResolver : DefaultContractResolver
        {
            internal static readonly SerializedFieldsResolver Instance = new SerializedFieldsResolver();

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                // Newtonsoft's default members include public properties and work on classes
                // without [Serializable], so nested plain objects get their properties set, and
                // non-[Serializable] classes are filled, unlike Unity, which skips both.
                List<MemberInfo> members = base.GetSerializableMembers(objectType);
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo fi in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (fi.IsDefined(typeof(SerializeField), true) && !members.Contains(fi))
                        {
                            members.Add(fi);
                        }
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                if (member is FieldInfo fi && fi.IsDefined(typeof(SerializeField), true))
                {
                    property.Readable = true;
                    property.Writable = true;
                }
                return property;
            }
        }
    }
}
