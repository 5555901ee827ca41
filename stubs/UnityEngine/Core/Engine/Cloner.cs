// Stand-in for Unity's Object.Instantiate (engine stand-in): prefabs are rebuilt from their spec, live objects are copied.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.CoreInternal
{
    internal static class Cloner
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.m_Destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (original is GameObject go)
            {
                return InstantiateTree(go, parent, worldSpace, position, rotation);
            }
            if (original is Component comp)
            {
                GameObject source = comp.gameObject;
                int index = source.m_Components.IndexOf(comp);
                GameObject clone = InstantiateTree(source, parent, worldSpace, position, rotation);
                return index >= 0 && index < clone.m_Components.Count ? clone.m_Components[index] : clone.GetComponent(comp.GetType());
            }
            Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
            // Non-GameObject objects get a shallow copy of every field here, private and
            // non-serialized fields included, so lists and other reference-type fields stay shared
            // with the original; Unity instead copies only the serialized data, giving the clone
            // its own copies of serialized lists and classes.
            CopyAllFields(original, copy, typeof(Object), null);
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject so)
            {
                ScriptableObject.Awaken(so);
            }
            return copy;
        }

        private static GameObject InstantiateTree(GameObject source, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            SceneData scene = parent != null ? parent.gameObject.m_Scene : SceneRegistry.Active;
            if (scene != null && scene.IsAssetContainer && (parent == null || !parent.gameObject.m_IsAsset))
            {
                scene = SceneRegistry.Active;
            }
            GameObject clone;
            if (source.m_Spec != null)
            {
                Lifecycle.SuspendDepth++;
                try
                {
                    // A prefab that has a spec is rebuilt from that spec rather than copied, so
                    // changes made at runtime to the loaded prefab object do not reach its clones;
                    // in Unity, Instantiate copies the prefab's current in-memory state.
                    clone = SpecLoader.BuildTree(source.m_Spec, scene, null, "instance of '" + source.name + "'");
                    clone.m_Spec = null;
                    Place(clone, source, parent, worldSpace, position, rotation);
                }
                finally
                {
                    Lifecycle.SuspendDepth--;
                }
            }
            else
            {
                Lifecycle.SuspendDepth++;
                try
                {
                    Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
                    clone = CopyStructure(source, scene, map);
                    foreach (KeyValuePair<Object, Object> pair in map)
                    {
                        if (pair.Key is Component && !(pair.Key is Transform))
                        {
                            CopySerializedFields(pair.Key, pair.Value, map);
                        }
                    }
                    Place(clone, source, parent, worldSpace, position, rotation);
                }
                finally
                {
                    Lifecycle.SuspendDepth--;
                }
            }
            clone.name = source.name + "(Clone)";
            if (!clone.m_IsAsset && Lifecycle.SuspendDepth == 0)
            {
                Lifecycle.ActivateTree(clone);
            }
            return clone;
        }

        private static void Place(GameObject clone, GameObject source, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            Transform t = clone.transform;
            t.localPosition = source.transform.localPosition;
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
            if (parent != null)
            {
                t.SetParent(parent, worldSpace && !position.HasValue);
            }
            if (position.HasValue)
            {
                t.position = position.Value;
            }
            if (rotation.HasValue)
            {
                t.rotation = rotation.Value;
            }
        }

        private static GameObject CopyStructure(GameObject source, SceneData scene, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name, source.transform is RectTransform, scene);
            go.tag = source.tag;
            go.layer = source.layer;
            map[source] = go;
            map[source.transform] = go.transform;
            CopyTransform(source.transform, go.transform);
            foreach (Component c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed)
                {
                    continue;
                }
                Component copy = go.AddComponent(c.GetType());
                if (copy == null)
                {
                    continue;
                }
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).m_Enabled = b.m_Enabled;
                }
                map[c] = copy;
            }
            foreach (Transform child in source.transform.m_Children)
            {
                if (child.m_GameObject.m_Destroyed)
                {
                    continue;
                }
                GameObject childCopy = CopyStructure(child.m_GameObject, scene, map);
                childCopy.transform.SetParent(go.transform, false);
            }
            if (!source.activeSelf)
            {
                go.SetActive(false);
            }
            return go;
        }

        private static void CopyTransform(Transform from, Transform to)
        {
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            if (from is RectTransform rf && to is RectTransform rt)
            {
                rt.anchorMin = rf.anchorMin;
                rt.anchorMax = rf.anchorMax;
                rt.pivot = rf.pivot;
                rt.sizeDelta = rf.sizeDelta;
            }
        }

        // The fields Unity would serialize (public or [SerializeField]); stand-in types keep all their state.
        private static void CopySerializedFields(object from, object to, Dictionary<Object, Object> map)
        {
            bool standIn = from.GetType().Assembly == typeof(Object).Assembly;
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo fi in t.GetFields(Flags))
                {
                    if (fi.IsInitOnly || fi.IsLiteral || fi.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    if (!standIn && !fi.IsPublic && !fi.IsDefined(typeof(SerializeField), true))
                    {
                        continue;
                    }
                    fi.SetValue(to, CopyValue(fi.GetValue(from), fi.FieldType, map, 0));
                }
            }
        }

        private static void CopyAllFields(object from, object to, Type stopAt, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != stopAt; t = t.BaseType)
            {
                foreach (FieldInfo fi in t.GetFields(Flags))
                {
                    if (!fi.IsLiteral)
                    {
                        fi.SetValue(to, fi.GetValue(from));
                    }
                }
            }
        }

        private static object CopyValue(object value, Type declared, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object uo)
            {
                return map != null && map.TryGetValue(uo, out Object mapped) ? mapped : uo;
            }
            if (value is Delegate)
            {
                return null;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || type.IsValueType || depth > 8)
            {
                return value;
            }
            if (value is Array array)
            {
                Type element = type.GetElementType();
                Array copy = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), element, map, depth + 1), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = type.GetGenericArguments()[0];
                IList copy = (IList)Activator.CreateInstance(type);
                if (!typeof(Delegate).IsAssignableFrom(element))
                {
                    foreach (object item in (IList)value)
                    {
                        copy.Add(CopyValue(item, element, map, depth + 1));
                    }
                }
                return copy;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !(value is IEnumerable) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object copy = Activator.CreateInstance(type, true);
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo fi in t.GetFields(Flags))
                    {
                        if (!fi.IsLiteral && !fi.IsDefined(typeof(NonSerializedAttribute), false))
                        {
                            fi.SetValue(copy, CopyValue(fi.GetValue(value), fi.FieldType, map, depth + 1));
                        }
                    }
                }
                return copy;
            }
            // Dictionaries and classes without [Serializable] come back as the same reference, so
            // the clone shares them with the original; Unity does not serialize such fields and
            // leaves them at the values the clone's own construction gives.
            return value;
        }
    }
}
