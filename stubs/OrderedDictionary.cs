// Stand-in for Truncon.Collections.OrderedDictionary<TKey, TValue>, which NuGet does not serve
// here: a dictionary that enumerates its entries in the order they were added.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Truncon.Collections
{
    /// <summary>
    /// Entries sit in a dictionary for lookup and a key list for order, so enumeration, Keys and
    /// Values follow first insertion, and setting an existing key through the indexer keeps its
    /// place.
    /// </summary>
    public class OrderedDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> values = new Dictionary<TKey, TValue>();
        private readonly List<TKey> keys = new List<TKey>();

        public TValue this[TKey key]
        {
            get { return values[key]; }
            set { if (!values.ContainsKey(key)) keys.Add(key); values[key] = value; }
        }

        public ICollection<TKey> Keys { get { return keys.ToList(); } }
        public ICollection<TValue> Values { get { return keys.Select(k => values[k]).ToList(); } }
        public int Count { get { return keys.Count; } }
        public bool IsReadOnly { get { return false; } }

        public void Add(TKey key, TValue value)
        {
            values.Add(key, value);
            keys.Add(key);
        }

        public void Add(KeyValuePair<TKey, TValue> item) { Add(item.Key, item.Value); }
        public bool ContainsKey(TKey key) { return values.ContainsKey(key); }
        public bool Contains(KeyValuePair<TKey, TValue> item) { return ((ICollection<KeyValuePair<TKey, TValue>>)values).Contains(item); }
        public bool TryGetValue(TKey key, out TValue value) { return values.TryGetValue(key, out value); }

        public bool Remove(TKey key)
        {
            keys.Remove(key);
            return values.Remove(key);
        }

        public bool Remove(KeyValuePair<TKey, TValue> item) { return Contains(item) && Remove(item.Key); }

        public void Clear()
        {
            values.Clear();
            keys.Clear();
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) { this.ToList().CopyTo(array, arrayIndex); }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return keys.Select(k => new KeyValuePair<TKey, TValue>(k, values[k])).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
