/// <summary>
/// Extends set membership with position lookup, a count and index access.
/// </summary>
public interface IImmutableOrderedSet<T> : IImmutableSet<T> {

	int IndexOf(T item);

	int Count { get; }

	T this[int index] { get; }

} // interface IImmutableOrderedSet
