using System.Collections.Generic;
using System.IO;

// Timed subtitles: items with a start and an end time (seconds) and a text, loaded by a format's reader.
public abstract class Subtitles
{
	public interface IItem
	{
		float Start { get; }
		float End { get; }
		string Text { get; }
	}

	protected readonly List<IItem> items = new List<IItem>();

	public abstract void Load(TextReader reader);

	public IItem[] ToArray()
	{
		return items.ToArray();
	}
}
