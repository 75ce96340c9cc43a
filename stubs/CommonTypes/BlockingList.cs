// Stands in for the maker's CommonTypes library: a list that several threads may use at once. It is an IList,
// so WPF gives it a sortable ListCollectionView; enumeration walks a copy taken under the lock.
using System;
using System.Collections;
using System.Collections.Generic;

namespace CommonTypes
{
    public class BlockingList<T> : IList<T>, IList
    {
        private readonly List<T> items = new List<T>();
        private readonly object sync = new object();

        public T this[int index]
        {
            get { lock (sync) return items[index]; }
            set { lock (sync) items[index] = value; }
        }

        public int Count { get { lock (sync) return items.Count; } }
        public bool IsReadOnly { get { return false; } }

        public void Add(T item) { lock (sync) items.Add(item); }
        public void Clear() { lock (sync) items.Clear(); }
        public bool Contains(T item) { lock (sync) return items.Contains(item); }
        public void CopyTo(T[] array, int arrayIndex) { lock (sync) items.CopyTo(array, arrayIndex); }
        public int IndexOf(T item) { lock (sync) return items.IndexOf(item); }
        public void Insert(int index, T item) { lock (sync) items.Insert(index, item); }
        public bool Remove(T item) { lock (sync) return items.Remove(item); }
        public void RemoveAt(int index) { lock (sync) items.RemoveAt(index); }

        public IEnumerator<T> GetEnumerator()
        {
            lock (sync) return ((IEnumerable<T>)items.ToArray()).GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        object IList.this[int index] { get { return this[index]; } set { this[index] = (T)value; } }
        bool IList.IsFixedSize { get { return false; } }
        bool ICollection.IsSynchronized { get { return true; } }
        object ICollection.SyncRoot { get { return sync; } }
        int IList.Add(object value) { lock (sync) { items.Add((T)value); return items.Count - 1; } }
        bool IList.Contains(object value) { return value is T && Contains((T)value); }
        int IList.IndexOf(object value) { return value is T ? IndexOf((T)value) : -1; }
        void IList.Insert(int index, object value) { Insert(index, (T)value); }
        void IList.Remove(object value) { if (value is T) Remove((T)value); }
        void ICollection.CopyTo(Array array, int index) { lock (sync) ((ICollection)items).CopyTo(array, index); }
    }
}
