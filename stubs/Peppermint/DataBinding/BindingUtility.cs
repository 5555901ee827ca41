// Stand-in for Peppermint DataBinding's BindingUtility (data-binding stand-in).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;

namespace Peppermint.DataBinding
{
    public static class BindingUtility
    {
        /// <summary>
        /// The nearest data context on the transform or one of its parents, or null.
        /// </summary>
        public static IDataContext FindDataContext(Transform transform)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var dataContext = t.GetComponent<IDataContext>();
                if (dataContext != null)
                {
                    return dataContext;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds the binding to the nearest data context (which binds it if it has a source).
        /// Logs an error and gives null when there is none.
        /// </summary>
        public static void AddBinding(IBinding binding, Transform transform, out IDataContext dataContext)
        {
            AddBinding(new[] { binding }, transform, out dataContext);
        }

        public static void AddBinding(IEnumerable<IBinding> bindings, Transform transform, out IDataContext dataContext)
        {
            dataContext = transform != null ? FindDataContext(transform) : null;
            if (dataContext == null)
            {
                Debug.LogErrorFormat("No DataContext found for {0}", transform != null ? transform.name : "null");
                return;
            }

            foreach (var binding in bindings)
            {
                dataContext.AddBinding(binding);
            }
        }

        /// <summary>
        /// Unbinds and removes; null arguments are ignored.
        /// </summary>
        public static void RemoveBinding(IBinding binding, IDataContext dataContext)
        {
            if (binding == null)
            {
                return;
            }
            RemoveBinding(new[] { binding }, dataContext);
        }

        public static void RemoveBinding(IEnumerable<IBinding> bindings, IDataContext dataContext)
        {
            if (bindings == null || dataContext == null)
            {
                return;
            }

            foreach (var binding in bindings)
            {
                dataContext.RemoveBinding(binding);
            }
        }

        /// <summary>
        /// The value at path (e.g. "ItemList[0].Name", "ItemList.Count") read from source; null
        /// when the path runs through null. Throws ArgumentException for an unknown member, a
        /// missing index or key, or a bad path.
        /// </summary>
        public static object GetValue(object source, string path)
        {
            var parsed = PropertyPath.Parse(path);
            object value = source;
            foreach (var step in parsed.Steps)
            {
                if (value == null)
                {
                    return null;
                }
                if (!PropertyPath.TryGetStep(value, step, out value))
                {
                    throw new ArgumentException("\"" + step + "\" is not there in path \"" + path + "\"");
                }
            }
            return value;
        }

        /// <summary>
        /// Stores value at path, converted to the member's type (a string is parsed: numbers,
        /// bool, enum names, types with Parse(string), else JSON). Throws ArgumentException when
        /// the path cannot be followed or written, InvalidOperationException when it runs
        /// through null.
        /// </summary>
        public static void SetValue(object source, string path, object value)
        {
            var parsed = PropertyPath.Parse(path);
            if (parsed.Steps.Count == 0)
            {
                throw new ArgumentException("An empty path cannot be written");
            }

            object holder = source;
            for (int i = 0; i < parsed.Steps.Count - 1; i++)
            {
                if (holder == null)
                {
                    throw new InvalidOperationException("Path \"" + path + "\" runs through null");
                }
                if (!PropertyPath.TryGetStep(holder, parsed.Steps[i], out holder))
                {
                    throw new ArgumentException("\"" + parsed.Steps[i] + "\" is not there in path \"" + path + "\"");
                }
            }
            if (holder == null)
            {
                throw new InvalidOperationException("Path \"" + path + "\" runs through null");
            }

            PropertyPath.SetStep(holder, parsed.Steps[parsed.Steps.Count - 1], value);
        }

        /// <summary>
        /// The command at path, or null if the property holds none. Throws ArgumentException when
        /// the value there is not an ICommand.
        /// </summary>
        public static ICommand GetCommand(object source, string path)
        {
            var value = GetValue(source, path);
            if (value == null)
            {
                return null;
            }
            if (value is ICommand command)
            {
                return command;
            }
            throw new ArgumentException("\"" + path + "\" holds a " + value.GetType().FullName + ", not an ICommand");
        }

        /// <summary>
        /// Converts a value to targetType as a binding does: null gives the type's default; a
        /// string target gets the value's text; a string value is parsed.
        /// </summary>
        public static object ConvertValue(object value, Type targetType)
        {
            if (targetType == typeof(object))
            {
                return value;
            }
            if (value == null)
            {
                return targetType.IsValueType && Nullable.GetUnderlyingType(targetType) == null
                    ? Activator.CreateInstance(targetType)
                    : null;
            }
            if (targetType.IsInstanceOfType(value))
            {
                return value;
            }

            var type = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(string))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (value is string text)
            {
                return Parse(text, type);
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, value);
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
            {
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }

            throw new InvalidCastException("Cannot convert " + value.GetType().FullName + " to " + targetType.FullName);
        }

        private static object Parse(string text, Type type)
        {
            if (type.IsEnum)
            {
                return Enum.Parse(type, text.Trim(), true);
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                return Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
            }

            var parse = type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
            if (parse != null && parse.ReturnType == type)
            {
                return parse.Invoke(null, BindingFlags.DoNotWrapExceptions, null, new object[] { text }, null);
            }

            var converter = TypeDescriptor.GetConverter(type);
            if (converter.CanConvertFrom(typeof(string)))
            {
                return converter.ConvertFromInvariantString(text);
            }

            try
            {
                return JsonConvert.DeserializeObject(text, type);
            }
            catch (JsonException e)
            {
                throw new FormatException("\"" + text + "\" cannot be read as " + type.FullName + ": " + e.Message);
            }
        }
    }
}
