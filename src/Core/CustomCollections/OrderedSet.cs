/*
 * Keeps unique items in insertion order by storing each item as both key and value of an
 * OrderedDictionary. Adding and removing raise ItemAdded or ItemRemoved afterwards, but Move and
 * Clear raise neither. SetStack treats the last position as its top.
 */
using System.Collections.Generic;

namespace CustomCollections
{
	/// <summary>
	/// Set that maintains insertion order.
	/// </summary>
	public class OrderedSet<T> : IImmutableOrderedSet<T>
	{
		public delegate void ItemChangeCallback(OrderedSet<T> sender, T item);

		private OrderedDictionary<T, T> items = new OrderedDictionary<T, T>();

		public ItemChangeCallback ItemAdded { get; set; }
		public ItemChangeCallback ItemRemoved { get; set; }

		private void FireItemChangeCallback(ItemChangeCallback callback, T item)
		{
			if (callback != null) callback(this, item);
		}

		public void Add(T item)
		{
			// A duplicate is ignored without a callback, so each item is held once.
			if (items.ContainsKey(item)) {
				return;
			}
			items.Add(item, item);
			FireItemChangeCallback(ItemAdded, item);
		}

		public void Insert(T item, int index)
		{
			if (items.ContainsKey(item)) {
				return;
			}
			items.Insert(index, item, item);
			FireItemChangeCallback(ItemAdded, item);
		}
		
		public void Move(T item, int newIndex)
		{
			if (!items.ContainsKey(item)) {
				return;
			}
			// Removing before inserting means newIndex counts positions after removal: moving a in
			// [a,b,c] to 2 gives [b,c,a].
			items.Remove(item);
			items.Insert(newIndex, item, item);
		}

		public void Remove(T item)
		{
			if (!items.ContainsKey(item)) {
				return;
			}
			items.Remove(item);
			FireItemChangeCallback(ItemRemoved, item);
		}

		public void RemoveAt(int index) {
			// The item is read before removal so the callback can receive it.
			var removed = items[index];
			items.RemoveAt(index);
			FireItemChangeCallback(ItemRemoved, removed);
		}

		public void Clear()
		{
			items.Clear();
		}

		public int IndexOf(T item)
		{
			return items.IndexOfKey(item);
		}
		
		public bool Contains(T item)
		{
			return items.ContainsKey(item);
		}

		public int Count { get { return items.Count; } }
		
		public T this[int index] {
			get { return items[index]; }
		}
	}

	/// <summary>
	/// Last-in-first-out collection that allows only unique stack entries.
	/// </summary>
	public class SetStack<T> : OrderedSet<T>
	{
		public void Push(T item)
		{
			// Pushing an item already present leaves its position unchanged, so it does not become
			// the top.
			this.Add(item);
		}

		public T Pop() {
			var item = this[Count - 1];
			this.RemoveAt(Count - 1);
			return item;
		}

		public T Peek()
		{
			return this[Count - 1];
		}
	}
}
