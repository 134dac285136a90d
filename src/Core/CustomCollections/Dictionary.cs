using System.Collections.Generic;

namespace CustomCollections
{
	/// <summary>
	/// Dictionary is a generic dictionary meant to be interchangeable with
	/// `CustomCollections.ImmutableDictionary` for allowing either for
	/// sceneloads.
	/// </summary>
	public class Dictionary<TKey, TValue>
		: System.Collections.Generic.Dictionary<TKey, TValue>
		, IImmutableDictionary<TKey, TValue>
	{
	}
}
