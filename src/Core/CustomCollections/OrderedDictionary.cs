/*
 * Keeps a dictionary in insertion order by pairing a list of keys, which holds the order, with a
 * key-to-value dictionary, which holds the values. Every change updates both. Add appends a key
 * and Insert places one at a position. The positional indexer and the enumerators go through the
 * key list. The generic pair enumerator yields key-value pairs, while the TValue and non-generic
 * enumerators yield values only.
 */
using System.Collections;
using System.Collections.Generic;

namespace CustomCollections
{
	/// <summary>
	/// Dictionary that keeps its keys in insertion order and can be indexed
	/// by position as well as by key.
	/// </summary>
	public class OrderedDictionary<TKey, TValue>
		: IImmutableOrderedDictionary<TKey, TValue>
	{
		private readonly System.Collections.Generic.List<TKey> keys = new System.Collections.Generic.List<TKey>();
		private readonly System.Collections.Generic.Dictionary<TKey, TValue> values = new System.Collections.Generic.Dictionary<TKey, TValue>();

		public void Add(TKey key, TValue value)
		{
			Insert(keys.Count, key, value);
		}

		public void Insert(int index, TKey key, TValue value)
		{
			// The dictionary is updated first, so a duplicate key throws before the key list is
			// touched.
			values.Add(key, value);
			keys.Insert(index, key);
		}

		public bool Remove(TKey key)
		{
			if (!values.Remove(key)) return false;
			// This is a linear search of the key list.
			keys.Remove(key);
			return true;
		}

		public void RemoveAt(int index)
		{
			// A bad index throws on keys[index] before anything is removed.
			values.Remove(keys[index]);
			keys.RemoveAt(index);
		}

		public void Clear()
		{
			keys.Clear();
			values.Clear();
		}

		public bool ContainsKey(TKey key)
		{
			return values.ContainsKey(key);
		}

		public int IndexOfKey(TKey key)
		{
			return keys.IndexOf(key);
		}

		public int Count { get { return keys.Count; } }

		public TValue this[int index] {
			get { return values[keys[index]]; }
			set { values[keys[index]] = value; }
		}

		/// <summary>
		/// This overload takes any object. A key of another type, or a missing key, returns
		/// default(TValue) unless throwExceptionOnFail is set; for example, on string keys this[5,
		/// false] returns default.
		/// </summary>
		public TValue this[object index, bool throwExceptionOnFail] {
			get {
				TValue value;
				if (index is TKey && values.TryGetValue((TKey)index, out value)) return value;
				if (throwExceptionOnFail) throw new KeyNotFoundException(string.Format("Key {0} is not found", index));
				return default(TValue);
			}
		}

		public TValue this[TKey key] {
			get { return values[key]; }
			set {
				// A new key is appended to the order, and an existing key keeps its position.
				if (!values.ContainsKey(key)) keys.Add(key);
				values[key] = value;
			}
		}

		/// <summary>
		/// This returns the internal list itself, not a copy, so enumerating it while the
		/// dictionary changes throws InvalidOperationException.
		/// </summary>
		public IEnumerable<TKey> Keys { get { return keys; } }

		public IEnumerable<TValue> Values {
			get {
				foreach (var key in keys) yield return values[key];
			}
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			foreach (var key in keys) yield return new KeyValuePair<TKey, TValue>(key, values[key]);
		}

		IEnumerator<TValue> IEnumerable<TValue>.GetEnumerator()
		{
			return Values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return Values.GetEnumerator();
		}
	}
}
