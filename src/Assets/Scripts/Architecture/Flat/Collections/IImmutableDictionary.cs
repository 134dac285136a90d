/*
 * Read-only lookup by key: a membership test plus a get-only indexer.
 */
namespace CustomCollections {

	public interface IImmutableDictionary<TKey, TValue> {

		bool ContainsKey(TKey key);

		TValue this[TKey key] { get; }

	} // interface IImmutableDictionary

} // namespace CustomCollections
