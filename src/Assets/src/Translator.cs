/*
 * Marks strings as translatable by wrapping them in $...$, with a literal $ written as $$ and an
 * optional #hint# prefix inside. Translate later replaces each marked segment with its entry from
 * a table loaded from XML.
 */
using UnityEngine;
using CustomCollections;

public class Translator
{
	/// <summary>
	/// Keyed by the unescaped segment content, hint prefix included, as read from each Original
	/// element.
	/// </summary>
	private readonly Dictionary<string, string> translation = new Dictionary<string, string>();
	
	/// <summary>
	/// Matches one $...$ segment whose inside is any mix of non-$ characters and doubled $$.
	/// </summary>
	private static readonly System.Text.RegularExpressions.Regex regex 
		= new System.Text.RegularExpressions.Regex("\\$(([^$]|\\$\\$)*)\\$");
	
	/// <summary>
	/// Text already starting with $ is taken as marked and returned unchanged; otherwise "a$b"
	/// becomes "$a$$b$".
	/// </summary>
	public static string MakeTranslatable (string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return text;
		}
		if (text[0] == '$')
		{
			return text;
		}
		
		return string.Format("${0}$", text.Replace("$", "$$"));
	}
	
	/// <summary>
	/// Adds the hint as a #hint# prefix inside the marker, so ("Play", "menu") gives
	/// "$#menu#Play$". Text already starting with # is taken to carry its own hint and is only
	/// wrapped.
	/// </summary>
	public static string MakeTranslatable (string text, string hint)
	{
		if (string.IsNullOrEmpty(text))
		{
			return text;
		}
		if (text[0] == '$')
		{
			return text;
		}
		if (text[0] == '#')
		{
			return string.Format("${0}$", text.Replace("$", "$$"));
		}
		
		return string.Format("$#{0}#{1}$", hint, text.Replace("$", "$$"));
	}
	
	public void LoadFromXML (string text)
	{
		var xdoc = new System.Xml.XmlDocument();
		xdoc.XmlResolver = null;
		xdoc.LoadXml(text);
		var items = xdoc.GetElementsByTagName("Item");
		for (var i = 0; i < items.Count; i++)
		{
			var item = items[i];
			// Each Item must have Original as its first child and Translation as its second, or
			// loading stops with an exception.
			if (item.ChildNodes[0].Name != "Original") throw new System.Exception();
			if (item.ChildNodes[1].Name != "Translation") throw new System.Exception();
			translation.Add(item.ChildNodes[0].InnerText, item.ChildNodes[1].InnerText);
		}
	}
	
	/// <summary>
	/// Replaces every marked segment; a segment with no table entry only loses its #hint# prefix,
	/// so "$#menu#Play$" becomes "Play".
	/// </summary>
	public string Translate (string text)
	{
		var result = text;
		if (string.IsNullOrEmpty(text))
		{
			return result;
		}
		
		for (var match = regex.Match(text); match.Success; match = match.NextMatch())
		{
			if (match.Groups.Count == 3)
			{
				var textGroup = match.Groups[1];
				if (textGroup.Captures.Count == 1)
				{
					string source = "$" + textGroup.Captures[0].Value + "$";
					// The lookup key is the unescaped content, so $$ inside the marker matches a
					// single $ in the table.
					string trans = textGroup.Captures[0].Value.Replace("$$", "$");

					if (string.IsNullOrEmpty(trans))
					{
						Debug.Log(string.Format("Strange string: {0}", text));
					}
					else
					if (translation.ContainsKey(trans))
					{
						trans = translation[trans];
					}
					else
					if (trans[0] == '#')
					{
						var index = trans.IndexOf('#', 1);
						if (index >= 0)
						{
							trans = trans.Remove(0, index + 1);
						}
					}
		
					// Replace swaps every occurrence of the marked segment, so a repeated segment
					// is fully handled by its first match.
					result = result.Replace(source, trans);
				}
				else
				{
					Debug.LogWarning("textGroup.Captures.Count != 1");
				}
			}
			else
			{
				Debug.LogWarning("match.Groups.Count != 3");
			}
		}
		
		return result;
	}
	
}
