namespace CustomCollections
{
	/// <summary>
	/// List whose Add, Clear and Remove can be overridden (WatchedList) and
	/// that can be handed out as an `IImmutableList`.
	/// </summary>
	public class List<T>
		: System.Collections.Generic.List<T>
		, IImmutableList<T>
	{
		protected System.Collections.Generic.List<T> items { get { return this; } }

		public new virtual void Add(T item)
		{
			base.Add(item);
		}

		public new virtual void Clear()
		{
			base.Clear();
		}

		public new virtual bool Remove(T item)
		{
			return base.Remove(item);
		}

		/// <summary>
		/// Puts the items in random order.
		/// </summary>
		public void Shuffle()
		{
			for (int i = Count - 1; i > 0; i--) {
				int j = UnityEngine.Random.Range(0, i + 1);
				T item = this[i];
				this[i] = this[j];
				this[j] = item;
			}
		}
	}
}
