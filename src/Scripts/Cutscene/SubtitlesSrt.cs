using System;
using System.Globalization;
using System.IO;
using System.Text;

// SubRip (.srt) subtitles: blocks parted by blank lines, each a counter line, a time line
// "00:00:01,500 --> 00:00:04,000" and one or more text lines.
public class SubtitlesSrt : Subtitles
{
	private class Item : IItem
	{
		public float Start { get; set; }
		public float End { get; set; }
		public string Text { get; set; }
	}

	private static float ParseTime(string value)
	{
		string[] parts = value.Trim().Replace(',', '.').Split(':');
		float seconds = 0;
		foreach (string part in parts)
			seconds = seconds * 60 + float.Parse(part, CultureInfo.InvariantCulture);
		return seconds;
	}

	public override void Load(TextReader reader)
	{
		items.Clear();

		string line;
		while ((line = reader.ReadLine()) != null)
		{
			int arrow = line.IndexOf("-->", StringComparison.Ordinal);
			if (arrow < 0)
				continue; // a counter or a stray line

			var item = new Item();
			item.Start = ParseTime(line.Substring(0, arrow));
			item.End = ParseTime(line.Substring(arrow + 3));

			var text = new StringBuilder();
			while ((line = reader.ReadLine()) != null && line.Trim().Length > 0)
			{
				if (text.Length > 0)
					text.Append('\n');
				text.Append(line.Trim());
			}
			item.Text = text.ToString();
			items.Add(item);

			if (line == null)
				break;
		}
	}
}
