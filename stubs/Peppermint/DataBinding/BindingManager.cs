// Stand-in for Peppermint DataBinding's BindingManager (data-binding stand-in).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Peppermint.DataBinding
{
    /// <summary>
    /// Named binding sources, and the data contexts registered to receive a source by name.
    /// </summary>
    public class BindingManager
    {
        private static BindingManager _instance;

        private readonly Dictionary<string, object> _sources = new Dictionary<string, object>();
        private readonly Dictionary<IDataContext, string> _contexts = new Dictionary<IDataContext, string>(ReferenceEqualityComparer.Instance);

        static BindingManager()
        {
            // The frame driver's Reset (between tests) starts a fresh manager.
            UnityEngine.FrameDriver.Resetting += () => _instance = null;
        }

        public static BindingManager Instance
        {
            get { return _instance ??= new BindingManager(); }
        }

        /// <summary>
        /// Names of the sources now registered.
        /// </summary>
        public IEnumerable<string> SourceNames
        {
            get { return _sources.Keys.ToArray(); }
        }

        /// <summary>
        /// Throws InvalidOperationException if the name is taken.
        /// </summary>
        public void AddSource(object source, string sourceName)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (sourceName == null)
            {
                throw new ArgumentNullException(nameof(sourceName));
            }
            if (_sources.ContainsKey(sourceName))
            {
                throw new InvalidOperationException("Binding source \"" + sourceName + "\" already exists");
            }

            _sources.Add(sourceName, source);
            foreach (var pair in _contexts.ToArray())
            {
                if (pair.Value == sourceName)
                {
                    pair.Key.Source = source;
                }
            }
        }

        /// <summary>
        /// Removes every name the source is registered under; contexts given it lose it.
        /// </summary>
        public void RemoveSource(object source)
        {
            foreach (var name in _sources.Where(p => ReferenceEquals(p.Value, source)).Select(p => p.Key).ToArray())
            {
                _sources.Remove(name);
                foreach (var pair in _contexts.ToArray())
                {
                    if (pair.Value == name)
                    {
                        pair.Key.Source = null;
                    }
                }
            }
        }

        /// <summary>
        /// The source registered under the name, or null.
        /// </summary>
        public object GetSource(string sourceName)
        {
            if (sourceName == null)
            {
                return null;
            }
            return _sources.TryGetValue(sourceName, out var source) ? source : null;
        }

        public void RegisterDataContext(IDataContext dataContext, string sourceName)
        {
            if (dataContext == null)
            {
                throw new ArgumentNullException(nameof(dataContext));
            }

            _contexts[dataContext] = sourceName;
            var source = GetSource(sourceName);
            if (source != null)
            {
                dataContext.Source = source;
            }
        }

        public void UnregisterDataContext(IDataContext dataContext)
        {
            if (dataContext != null)
            {
                _contexts.Remove(dataContext);
            }
        }
    }
}
