// Stand-in for Peppermint DataBinding's IDataContext, DataContext and DataContextRegister (data-binding stand-in).
using System.Collections.Generic;
using UnityEngine;

namespace Peppermint.DataBinding
{
    /// <summary>
    /// Holds the source that the bindings of the binders below it are bound to.
    /// </summary>
    public interface IDataContext
    {
        object Source { get; set; }

        void AddBinding(IBinding binding);

        void RemoveBinding(IBinding binding);
    }

    /// <summary>
    /// Binders find the nearest DataContext on their object or a parent. Setting Source binds
    /// every binding added to it (null unbinds them).
    /// </summary>
    public class DataContext : MonoBehaviour, IDataContext
    {
        private readonly List<IBinding> _bindings = new List<IBinding>();
        private object _source;

        public object Source
        {
            get { return _source; }
            set
            {
                if (ReferenceEquals(_source, value))
                {
                    return;
                }

                _source = value;
                foreach (var binding in _bindings.ToArray())
                {
                    if (value != null)
                    {
                        binding.Bind(value);
                    }
                    else
                    {
                        binding.Unbind();
                    }
                }
            }
        }

        public void AddBinding(IBinding binding)
        {
            if (binding == null || _bindings.Contains(binding))
            {
                return;
            }

            _bindings.Add(binding);
            if (_source != null)
            {
                binding.Bind(_source);
            }
        }

        public void RemoveBinding(IBinding binding)
        {
            if (binding != null && _bindings.Remove(binding))
            {
                binding.Unbind();
            }
        }
    }

    /// <summary>
    /// Gives the DataContext on this object the BindingManager source named sourceName, now or
    /// when it is added (adds a DataContext if the object has none).
    /// </summary>
    public class DataContextRegister : MonoBehaviour
    {
        public string sourceName;

        private IDataContext _dataContext;

        private void Awake()
        {
            _dataContext = GetComponent<IDataContext>();
            if (_dataContext == null)
            {
                _dataContext = gameObject.AddComponent<DataContext>();
            }

            BindingManager.Instance.RegisterDataContext(_dataContext, sourceName);
        }

        private void OnDestroy()
        {
            if (_dataContext != null)
            {
                BindingManager.Instance.UnregisterDataContext(_dataContext);
            }
        }
    }
}
