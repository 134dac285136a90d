/// <summary>
/// Membership test only, with no enumeration, no count and no way to add items.
/// </summary>
public interface IImmutableSet<T> {

	bool Contains(T item);

} // interface IImmutableSet
