/*
 * Read-only list surface: search by item, count, index access, array conversion and enumeration.
 */
using System.Collections;
using System.Collections.Generic;

namespace CustomCollections {

	public interface IImmutableList<T> : IEnumerable, IEnumerable<T> {

		int IndexOf(T item);

		bool Contains(T item);

		int Count { get; }

		T this[int index] { get; }

		T[] ToArray();

		/// <summary>
		/// Re-declares GetEnumerator to return the struct List&lt;T&gt;.Enumerator, so foreach over
		/// this interface type needs no boxed enumerator.
		/// </summary>
		new List<T>.Enumerator GetEnumerator();

	} // interface IImmutableList
	
} // namespace CustomCollections
