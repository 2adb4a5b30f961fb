// Stand-in for the Thrift 0.9 C# runtime, written for this project (no registry serves a usable one).
// The set type generated code uses for Thrift set<T> fields.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Thrift.Collections
{
    [Serializable]
    public class THashSet<T> : ICollection<T>
    {
        private readonly HashSet<T> set;

        public THashSet() { set = new HashSet<T>(); }
        public THashSet(IEnumerable<T> items) { set = new HashSet<T>(items); }

        public int Count { get { return set.Count; } }
        public bool IsReadOnly { get { return false; } }
        public void Add(T item) { set.Add(item); }
        public void Clear() { set.Clear(); }
        public bool Contains(T item) { return set.Contains(item); }
        public void CopyTo(T[] array, int arrayIndex) { set.CopyTo(array, arrayIndex); }
        public bool Remove(T item) { return set.Remove(item); }
        public IEnumerator<T> GetEnumerator() { return set.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return set.GetEnumerator(); }
    }
}
