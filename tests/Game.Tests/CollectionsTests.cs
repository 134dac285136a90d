/*
 * Checks three CustomCollections types through their ItemAdded and ItemRemoved callbacks:
 * OrderedSet ignores a duplicate Add and a missing Remove without raising anything, SetStack pops
 * in reverse push order, and WatchedList reports each removed item on Clear.
 */
using CustomCollections;
using Xunit;

public class CollectionsTests
{
	/// <summary>
	/// Hooks both callbacks into one list of "+item" and "-item" events; a SetStack is passed here
	/// as an OrderedSet.
	/// </summary>
	static List<string> Record<T>(OrderedSet<T> set)
	{
		var events = new List<string>();
		set.ItemAdded = (sender, item) => events.Add("+" + item);
		set.ItemRemoved = (sender, item) => events.Add("-" + item);
		return events;
	}

	[Fact]
	public void OrderedSetKeepsOrderAndRaisesItsCallbacks()
	{
		var set = new OrderedSet<string>();
		var events = Record(set);
		set.Add("a");
		set.Add("b");
		// A duplicate Add changes nothing and raises no callback.
		set.Add("a");
		set.Insert("c", 0);
		Assert.Equal(new[] { "c", "a", "b" }, new[] { set[0], set[1], set[2] });

		set.Move("b", 0);
		Assert.Equal(new[] { "b", "c", "a" }, new[] { set[0], set[1], set[2] });
		Assert.Equal(2, set.IndexOf("a"));

		set.Remove("c");
		set.Remove("missing");
		set.RemoveAt(0);
		Assert.Equal(1, set.Count);
		Assert.True(set.Contains("a"));
		Assert.Equal(new[] { "+a", "+b", "+c", "-c", "-b" }, events);
	}

	[Fact]
	public void SetStackPopsTheLastPushed()
	{
		var stack = new SetStack<int>();
		var events = Record(stack);
		stack.Push(1);
		stack.Push(2);
		stack.Push(1);
		Assert.Equal(2, stack.Peek());
		Assert.Equal(2, stack.Pop());
		Assert.Equal(1, stack.Pop());
		Assert.Equal(new[] { "+1", "+2", "-2", "-1" }, events);
	}

	[Fact]
	public void WatchedListReportsEveryAddAndRemoveIncludingClear()
	{
		var list = new WatchedList<string>();
		var events = new List<string>();
		list.ItemAdded = (sender, item) => events.Add("+" + item);
		list.ItemRemoved = (sender, item) => events.Add("-" + item);
		list.Add("x");
		list.Add("y");
		Assert.False(list.Remove("z"));
		Assert.True(list.Remove("x"));
		list.Add("w");
		list.Clear();
		Assert.Empty(list);
		Assert.Equal(new[] { "+x", "+y", "-x", "+w", "-y", "-w" }, events);
	}
}
