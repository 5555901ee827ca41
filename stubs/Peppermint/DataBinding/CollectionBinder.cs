// Stand-in for Peppermint DataBinding's CollectionBinder (data-binding stand-in).
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Peppermint.DataBinding
{
    /// <summary>
    /// Keeps one copy of itemTemplate under container (this object when unset) per item of the
    /// list at path; each copy's DataContext has its item as the source.
    /// </summary>
    [Binder]
    public class CollectionBinder : MonoBehaviour
    {
        public string path;
        public GameObject itemTemplate;
        public Transform container;

        private IBinding binding;
        private IDataContext dataContext;
        private IEnumerable _list;
        private readonly List<KeyValuePair<object, GameObject>> _views = new List<KeyValuePair<object, GameObject>>();

        public object Source
        {
            get { return _list; }
            set { Attach(value as IEnumerable); }
        }

        private void Start()
        {
            binding = new Binding(path, this, "Source");
            BindingUtility.AddBinding(binding, transform, out dataContext);
        }

        private void OnDestroy()
        {
            BindingUtility.RemoveBinding(binding, dataContext);
            Attach(null);
        }

        private void Attach(IEnumerable list)
        {
            if (_list is INotifyCollectionChanged old)
            {
                old.CollectionChanged -= OnCollectionChanged;
            }

            _list = list;
            if (_list is INotifyCollectionChanged changed)
            {
                changed.CollectionChanged += OnCollectionChanged;
            }

            Rebuild();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add when e.Item is IEnumerable<object> batch:
                    // A list raised as a whole (an ObservableList is IList<T>, not IList) is a batch.
                    foreach (var item in batch)
                    {
                        AddView(item);
                    }
                    break;
                case NotifyCollectionChangedAction.Add:
                    AddView(e.Item);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    RemoveView(e.Item);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    RemoveView(e.OldItem);
                    AddView(e.Item);
                    break;
                default:
                    Rebuild();
                    break;
            }
        }

        private void Rebuild()
        {
            foreach (var view in _views.ToArray())
            {
                RemoveView(view.Key);
            }

            if (_list != null)
            {
                foreach (var item in _list)
                {
                    AddView(item);
                }
            }
        }

        private void AddView(object item)
        {
            var view = (GameObject)Instantiate(itemTemplate, container != null ? container : transform);
            view.SetActive(true);
            var context = view.GetComponent<DataContext>() ?? view.AddComponent<DataContext>();
            context.Source = item;
            _views.Add(new KeyValuePair<object, GameObject>(item, view));
        }

        private void RemoveView(object item)
        {
            var index = _views.FindIndex(p => ReferenceEquals(p.Key, item));
            if (index >= 0)
            {
                Destroy(_views[index].Value);
                _views.RemoveAt(index);
            }
        }
    }
}
