/*
 * Values held both by key and by position: test a key, find its index, count, read by key or
 * index, and enumerate values.
 */
using System.Collections.Generic;

namespace CustomCollections {

	public interface IImmutableOrderedDictionary<TKey, TValue> : IEnumerable<TValue> {

		bool ContainsKey(TKey key);

		int IndexOfKey(TKey key);

		int Count { get; }

		TValue this[int index] { get; set; }

		TValue this[object index, bool throwExceptionOnFail] { get; }

		TValue this[TKey key] { get; }

	} // interface IImmutableOrderedDictionary

} // namespace CustomCollections
