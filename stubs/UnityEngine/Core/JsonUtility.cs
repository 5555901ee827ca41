// Stand-in for Unity's UnityEngine.JsonUtility (engine stand-in): public and [SerializeField] fields, no properties, via Newtonsoft.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsResolver(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            return JsonConvert.DeserializeObject(json, type, s_Settings);
        }

        private sealed class FieldsResolver : DefaultContractResolver
        {
            /// <summary>
            /// Fields are chosen only by being public or [SerializeField], so nested classes
            /// without [Serializable] are still filled here through Newtonsoft, unlike Unity, which
            /// leaves their fields out.
            /// </summary>
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<MemberInfo> members = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!fi.IsDefined(typeof(NonSerializedAttribute), false) && (fi.IsPublic || fi.IsDefined(typeof(SerializeField), true)))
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
                property.Readable = true;
                property.Writable = true;
                return property;
            }
        }
    }
}
