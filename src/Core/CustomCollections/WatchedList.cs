/*
 * A List that calls ItemAdded after each Add and ItemRemoved after each Remove that found the
 * item.
 */
using System.Collections.Generic;

namespace CustomCollections
{
	/// <summary>
	/// List that notifies you when add or remove occur.
	/// </summary>
	public class WatchedList<T> : List<T>
	{
		public delegate void ItemChangeCallback(WatchedList<T> sender, T item);

		public ItemChangeCallback ItemAdded { get; set; }
		public ItemChangeCallback ItemRemoved { get; set; }

		private void FireItemChangeCallback(ItemChangeCallback callback, T item)
		{
			if (callback != null) callback(this, item);
		}

		public override void Add(T item)
		{
			base.Add(item);
			FireItemChangeCallback(ItemAdded, item);
		}

		public override void Clear()
		{
			// Clear empties the list through Remove, one front item at a time, so every item
			// raises ItemRemoved.
			while (items.Count > 0) {
				Remove(items[0]);
			}
		}

		public override bool Remove(T item)
		{
			var didRemove = base.Remove(item);
			if (didRemove) FireItemChangeCallback(ItemRemoved, item);
			return didRemove;
		}
	}
}
