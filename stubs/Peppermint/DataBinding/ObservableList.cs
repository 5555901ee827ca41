// Stand-in for Peppermint DataBinding's ObservableList and collection-change notification (data-binding stand-in).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Peppermint.DataBinding
{
    public enum NotifyCollectionChangedAction
    {
        Add,
        Remove,
        Replace,
        Move,
        Reset
    }

    /// <summary>
    /// What changed: Item is the added or removed item, or a list of them for a batch Add (the new one
    /// for Replace, with OldItem the replaced one); Index is its position, -1 when not known. Reset
    /// means "re-read it all".
    /// </summary>
    public class NotifyCollectionChangedEventArgs : EventArgs
    {
        public NotifyCollectionChangedAction Action { get; }
        public object Item { get; }
        public object OldItem { get; }
        public int Index { get; }

        public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action)
            : this(action, null, -1)
        {
        }

        public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, object item, int index = -1)
        {
            Action = action;
            Item = item;
            Index = index;
        }

        public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, object newItem, object oldItem, int index)
            : this(action, newItem, index)
        {
            OldItem = oldItem;
        }
    }

    /// <summary>
    /// Raised with (sender, change) after a collection changed.
    /// </summary>
    public interface INotifyCollectionChanged
    {
        event Action<object, NotifyCollectionChangedEventArgs> CollectionChanged;
    }

    /// <summary>
    /// A list that raises CollectionChanged after every change while IsNotifying is on; with it off,
    /// the owner raises one change itself through NotifyCollectionChanged.
    /// </summary>
    public class ObservableList<T> : IList<T>, IReadOnlyList<T>, INotifyCollectionChanged
    {
        private readonly List<T> _items;

        public event Action<object, NotifyCollectionChangedEventArgs> CollectionChanged;

        public bool IsNotifying { get; set; } = true;

        public ObservableList()
        {
            _items = new List<T>();
        }

        public ObservableList(IEnumerable<T> collection)
        {
            _items = new List<T>(collection);
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public T this[int index]
        {
            get { return _items[index]; }
            set
            {
                var old = _items[index];
                _items[index] = value;
                Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, old, index));
            }
        }

        public void Add(T item)
        {
            _items.Add(item);
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, _items.Count - 1));
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        public void Insert(int index, T item)
        {
            _items.Insert(index, item);
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public bool Remove(T item)
        {
            var index = _items.IndexOf(item);
            if (index < 0)
            {
                return false;
            }

            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            var item = _items[index];
            _items.RemoveAt(index);
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        public void Clear()
        {
            _items.Clear();
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Sorts in place and raises one Reset.
        /// </summary>
        public void Sort(Comparison<T> comparison)
        {
            _items.Sort(comparison);
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool Contains(T item)
        {
            return _items.Contains(item);
        }

        public int IndexOf(T item)
        {
            return _items.IndexOf(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _items.CopyTo(array, arrayIndex);
        }

        public List<T>.Enumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        public void NotifyCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            CollectionChanged?.Invoke(this, args);
        }

        private void Raise(NotifyCollectionChangedEventArgs args)
        {
            if (IsNotifying)
            {
                NotifyCollectionChanged(args);
            }
        }
    }
}
