/*
 * Keeps a List<T> behind one private lock and reports each change through CollectionChanged. Each
 * member holds the lock only for its own list access and raises the event after releasing it.
 * Where the inherited Dispatcher is set and the caller is on another thread, the event goes
 * through that Dispatcher. The non-generic IList members forward to the generic ones so that
 * collection views can edit the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace IS.Helper
{
    /// <summary>
    /// List guarded by a lock. Enumeration walks a copy, so handlers may add or remove items
    /// while the list is being enumerated. Between BeginUpdate and EndUpdate, CanUpdate is false
    /// and subclasses skip their validation; EndUpdate tells the listeners the list was reset.
    /// </summary>
    public class ThreadSafeCollection<T> : Base, IList<T>, IList, INotifyCollectionChanged
    {
        private readonly List<T> _Items = new List<T>();
        private readonly object _Lock = new object();
        /// <summary>
        /// Depth of nested BeginUpdate calls; CanUpdate is true only at zero.
        /// </summary>
        private int _UpdateLevel;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public bool CanUpdate
        {
            get { return _UpdateLevel == 0; }
        }

        /// <summary>
        /// True when the list holds no item.
        /// </summary>
        public bool IsNull
        {
            get { return Count == 0; }
        }

        public int Count
        {
            get
            {
                lock (_Lock)
                {
                    return _Items.Count;
                }
            }
        }

        public T this[int index]
        {
            get { return GetItem(index); }
            // The old item is read and replaced under one lock, so the Replace event pairs the
            // value that was really overwritten. An index out of range throws before any event.
            set
            {
                T old;
                lock (_Lock)
                {
                    old = _Items[index];
                    _Items[index] = value;
                }
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, old, index));
            }
        }

        public T GetItem(int index)
        {
            lock (_Lock)
            {
                return _Items[index];
            }
        }

        public virtual void Add(T item)
        {
            int index;
            // The index is read inside the same lock as the Add, so another thread's Add cannot
            // shift the position reported in the event.
            lock (_Lock)
            {
                _Items.Add(item);
                index = _Items.Count - 1;
            }
            // The event is raised after the lock is released, so a handler, even one run on the
            // Dispatcher's thread, can call back into the list without waiting on a lock held
            // here.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public void Insert(int index, T item)
        {
            lock (_Lock)
            {
                _Items.Insert(index, item);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public bool Remove(T item)
        {
            int index;
            lock (_Lock)
            {
                index = _Items.IndexOf(item);
                // A missing item leaves the list alone, raises no event and returns false.
                if (index < 0)
                {
                    return false;
                }
                _Items.RemoveAt(index);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            return true;
        }

        public void RemoveAt(int index)
        {
            Remove(GetItem(index));
        }

        public void Clear()
        {
            lock (_Lock)
            {
                _Items.Clear();
            }
            // Reset is raised even when the list was already empty.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool Contains(T item)
        {
            lock (_Lock)
            {
                return _Items.Contains(item);
            }
        }

        public int IndexOf(T item)
        {
            lock (_Lock)
            {
                return _Items.IndexOf(item);
            }
        }

        /// <summary>
        /// The item is removed and then inserted, so newIndex counts positions in the list without
        /// the item: [a, b, c] with Move(0, 2) gives [b, c, a].
        /// </summary>
        public void Move(int oldIndex, int newIndex)
        {
            T item;
            lock (_Lock)
            {
                item = _Items[oldIndex];
                _Items.RemoveAt(oldIndex);
                _Items.Insert(newIndex, item);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, item, newIndex, oldIndex));
        }

        public void BeginUpdate()
        {
            lock (_Lock)
            {
                _UpdateLevel++;
            }
        }

        public void EndUpdate()
        {
            lock (_Lock)
            {
                // An EndUpdate without a matching BeginUpdate leaves the level at zero instead of
                // going negative, and it still raises Reset.
                if (_UpdateLevel > 0)
                {
                    _UpdateLevel--;
                }
            }
            // Reset fires only when the outermost pair ends. Begin, Begin, End leaves the level at
            // 1 and stays silent; the next End drops it to 0 and raises Reset.
            if (CanUpdate)
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (_Lock)
            {
                _Items.CopyTo(array, arrayIndex);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            T[] copy;
            lock (_Lock)
            {
                // The copy is taken under the lock, so it holds one consistent state; changes made
                // after this call do not appear in it.
                copy = _Items.ToArray();
            }
            return ((IEnumerable<T>)copy).GetEnumerator();
        }

        /// <summary>
        /// Raises CollectionChanged on the user interface thread when the host has set one.
        /// </summary>
        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            var handler = CollectionChanged;
            if (handler == null)
            {
                return;
            }
            // Without a Dispatcher, or when already on its thread, handlers run directly on the
            // calling thread; otherwise the call goes through Dispatcher.Invoke.
            if (Dispatcher != null && !Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(handler, this, e);
            }
            else
            {
                handler(this, e);
            }
        }

        #region Non-generic list, for the grids' collection views

        bool ICollection<T>.IsReadOnly
        {
            get { return false; }
        }

        bool IList.IsReadOnly
        {
            get { return false; }
        }

        bool IList.IsFixedSize
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            // Exposes the private lock, so code that locks SyncRoot blocks every member of this
            // list until it lets go.
            get { return _Lock; }
        }

        bool ICollection.IsSynchronized
        {
            get { return true; }
        }

        object IList.this[int index]
        {
            get { return this[index]; }
            set { this[index] = (T)value; }
        }

        int IList.Add(object value)
        {
            Add((T)value);
            return IndexOf((T)value);
        }

        bool IList.Contains(object value)
        {
            // A value that is not a T, null included, gives false here and -1 from IndexOf below.
            return value is T && Contains((T)value);
        }

        int IList.IndexOf(object value)
        {
            return value is T ? IndexOf((T)value) : -1;
        }

        void IList.Insert(int index, object value)
        {
            Insert(index, (T)value);
        }

        void IList.Remove(object value)
        {
            // Values of another type are ignored without an error.
            if (value is T)
            {
                Remove((T)value);
            }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            lock (_Lock)
            {
                ((ICollection)_Items).CopyTo(array, index);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
