/*
 * Renders a string as a flat text mesh. The translated text is split into words, wrapped into
 * lines inside Size, aligned horizontally and vertically, and then turned into one textured quad
 * per glyph of the FlatFont. Every property setter ends in Dirty, which rebuilds the mesh at once,
 * or between BeginUpdate and EndUpdate only flags it, so a batch of changes costs one rebuild.
 * UpdateMesh drives the whole path: UpdateFormattedText fills formattedText through GetWordList
 * and the alignment passes, and AddText reads that layout to emit vertices. CustomUpdate watches
 * the font's atlas texture and rebuilds when it changes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public class TextOut : CustomMonoBehaviour
{
	
	public enum Alignment
	{
		Left,
		Center,
		Right,
		Justify
	}

	public enum VerticalAlignment
	{
		Top,
		Middle,
		Bottom
	}
	
	[SerializeField]
	private FlatFont font;
	[SerializeField]
	private string text;
	[System.NonSerialized]
	private string translatedText;
	[SerializeField]
	private Color color;
	[SerializeField]
	private Alignment align;
	[SerializeField]
	private VerticalAlignment verticalAlign;
	[SerializeField]
	private float verticalOffset;
	[SerializeField]
	private float lineSpacing;
	[SerializeField]
	private Vector2 scale;
	[SerializeField]
	private Vector2 size;
	
	/// <summary>
	/// isUpdating marks an open BeginUpdate batch; dirty records that a change arrived during it.
	/// </summary>
	private bool isUpdating = false;
	private bool dirty = false;
	
	/// <summary>
	/// Texture seen on the last CustomUpdate, compared each frame to detect a new atlas texture.
	/// </summary>
	private Texture previousTexture;

	/// <summary>
	/// Shared by all instances and cleared at each use, so word splitting needs no new builder per
	/// rebuild.
	/// </summary>
	private static readonly StringBuilder GetWordList_stringBuilder = new StringBuilder();
	
	/// <summary>
	/// One laid-out word: x and y are its top-left corner in layout space, where y grows downward
	/// from the top of the page.
	/// </summary>
	private class TextWord
	{
		public string text;
		public float x;
		public float y;
		public float width;
		public float height;
	}
	
	/// <summary>
	/// Lines of words, top line first; rebuilt in full on every mesh update.
	/// </summary>
	private List<List<TextWord>> formattedText;
	
	public FlatFont Font
	{
		get
		{
			return font;
		}
		set
		{
			// Setters return early on equal values, so assigning the same value never triggers a
			// rebuild.
			if (value == font)
			{
				return;
			}
			font = value;
			Dirty();
		}
	}
	
	public string Text
	{
		get
		{
			return text;
		}
		set
		{
			if (value == text) 
				return;
			text = value;
            // The translated form is recomputed only when the raw text actually changes.
            translatedText = Localisation.Translator.Translate(value);
			Dirty();
		}
	}
	
	public string TranslatedText
	{
		get { return translatedText; }
	}
	
	public Color Color
	{
		get
		{
			return color;
		}
		set
		{
			if (value == color)
			{
				return;
			}
			color = value;
			Dirty();
		}
	}

	public Alignment Align
	{
		get
		{
			return align;
		}
		set
		{
			if (value == align)
			{
				return;
			}
			align = value;
			Dirty();
		}
	}
	
	public VerticalAlignment VerticalAlign
	{
		get
		{
			return verticalAlign;
		}
		set
		{
			if (value == verticalAlign)
			{
				return;
			}
			verticalAlign = value;
			Dirty();
		}
	}
	
	public int LinesCount
	{
		get
		{
			return formattedText == null ? 0 : formattedText.Count;
		}
	}
	
	public float VerticalOffset
	{
		get
		{
			return verticalOffset;
		}
		set
		{
			if (value == verticalOffset)
			{
				return;
			}
			verticalOffset = value;
			Dirty();
		}
	}

	public float LineSpacing
	{
		get
		{
			return lineSpacing;
		}
		set
		{
			if (value == lineSpacing)
			{
				return;
			}
			lineSpacing = value;
			Dirty();
		}
	}
	
	public Vector2 Scale
	{
		get
		{
			return scale;
		}
		set
		{
			if (value == scale)
			{
				return;
			}
			scale = value;
			Dirty();
		}
	}

	public Vector2 Size
	{
		get
		{
			return size;
		}
		set
		{
			if (size.x != value.x || size.y != value.y)
			{
				size = value;
				Dirty();
			}
		}
	}

	/// <summary>
	/// Splits translatedText into words that keep the spaces and hyphens following them. A word
	/// starts at the first character, at every '\r', and wherever a word character follows a space
	/// or hyphen, so "to be-ok" yields "to ", "be-" and "ok". Each word's text is stored when the
	/// next one starts, and the last one after the loop; empty text gives an empty list.
	/// </summary>
	private void GetWordList(List<TextWord> accumulator)
	{
		accumulator.Clear();
	    var wordBuffer = GetWordList_stringBuilder;
	    wordBuffer.Remove(0, wordBuffer.Length); // Clear

        var current = -1;
		var wasWordChar = false;
        for (var i = 0; i < translatedText.Length; i++)
		{
			char next = translatedText[i];
			// Only space and hyphen count as separators; every other character, '\r' included, is
			// a word character.
			bool isWordChar = " -".IndexOf(next) < 0;
			// A '\r' always opens a new word, even right after a separator, so the layout can
			// treat it as a forced line break.
			if ((next == '\r') || (i == 0) || (!wasWordChar && isWordChar))
			{
				accumulator.Add(new TextWord());
				if (current >= 0)
				{
					accumulator[current].text = string.Copy(wordBuffer.ToString());
				}
				current += 1;
				wordBuffer.Remove(0, wordBuffer.Length);
			}
			wordBuffer.Append(next);
	        wasWordChar = isWordChar;
        }
		if (wordBuffer.Length > 0)
		{
			accumulator[current].text = string.Copy(wordBuffer.ToString());
		}
	}

	/// <summary>
	/// Walks each line from its last word backwards, placing each word's right edge where the
	/// previous one began; with page width 100 and widths 30 and 20, the words land at 50 and 80.
	/// </summary>
	private void DoAlignRight(float pageWidth)
	{
		for (int i = 0; i < formattedText.Count; i++)
		{
			float x = pageWidth;
			for (int j = formattedText[i].Count - 1; j >= 0; j--)
			{
				formattedText[i][j].x = x - formattedText[i][j].width;
				x -= formattedText[i][j].width;
			}
		}
	}
	
	/// <summary>
	/// Sums a line's widths and starts it at half the leftover space: page 100 and text 60 start at
	/// x 20.
	/// </summary>
	private void DoAlignCenter(float pageWidth)
	{
		for (int i = 0; i < formattedText.Count; i++)
		{
			var textWidth = 0.0f;
			for (var j = 0; j < formattedText[i].Count; j++)
			{
				textWidth += formattedText[i][j].width;
			}
			var x = (pageWidth - textWidth) / 2.0f;
			for (var j = 0; j < formattedText[i].Count; j++)
			{
				formattedText[i][j].x = x;
				x += formattedText[i][j].width;
			}
		}
	}

	/// <summary>
	/// Spreads the leftover width over the gaps between nonzero-width words, but only on lines that
	/// fill at least 70% of the page and overflow it by less than one unit; other lines stay
	/// left-aligned.
	/// </summary>
	private void DoAlignJustify(float pageWidth)
	{
		for (int i = 0; i < formattedText.Count; i++)
		{
			float textWidth = 0f;
			int spaces = -1;
			for (int j = 0; j < formattedText[i].Count; j++)
			{
				textWidth += formattedText[i][j].width;
				if (formattedText[i][j].width > 0.0f)
				{
					spaces += 1;
				}
			}
			float dw;
			// Example: page 100 and widths 30, 30 and 20 give textWidth 80 and two gaps, so dw is
			// 10 and the words start at 0, 40 and 80, ending at 100.
			if ((spaces > 0) && (textWidth >= pageWidth * 0.7f) && (textWidth < pageWidth + 1.0f))
			{
				dw = Mathf.Max(0.0f, (pageWidth - textWidth) / spaces);
			}
			else
			{
				dw = 0.0f;
			}
			// Zero unless the line is wider than the page, in which case it starts left of zero by
			// half the overflow.
			float x = Mathf.Min(0.0f, (pageWidth - textWidth) / 2.0f);
			for (int j = 0; j < formattedText[i].Count; j++)
			{
				formattedText[i][j].x = x;
				if (formattedText[i][j].width > 0.0f)
				{
					x += formattedText[i][j].width + dw;
				}
			}
		}
	}
	
	/// <summary>
	/// Measures from the top of the first line's first word down to the lowest word bottom on the
	/// last line, and gives 0 when there are no lines. Three lines of height 10 with line spacing 1
	/// sit at y 0, 10 and 20, giving 30.
	/// </summary>
	private void CalcTextHeight(out float h)
	{
		h = 0.0f;
		int i = formattedText.Count-1;
		if (i >= 0)
		{
			float minY = 0.0f;
			if (formattedText[0].Count > 0)
			{
				minY = formattedText[0][0].y;
			}
			for (int j = 0; j < formattedText[i].Count; j++)
			{
				if (formattedText[i][j].y + formattedText[i][j].height > h)
				{
					h = formattedText[i][j].y + formattedText[i][j].height;
				}
			}
			h = h - minY;
		}
	}
	
	/// <summary>
	/// Moves every word down by half the free page height; it must run after wrapping because it
	/// measures the current y values.
	/// </summary>
	private void DoVAlignMiddle(float pageHeight)
	{
		float textHeight;
		CalcTextHeight(out textHeight);
		for (int i = 0; i < formattedText.Count; i++)
		{
			for (int j = 0; j < formattedText[i].Count; j++)
			{
				formattedText[i][j].y = (pageHeight - textHeight) / 2.0f + formattedText[i][j].y;
			}
		}
	}

	/// <summary>
	/// Moves every word down so that the last line's bottom meets the page bottom.
	/// </summary>
	private void DoVAlignBottom(float pageHeight)
	{
		float textHeight;
		CalcTextHeight(out textHeight);
		for (int i = 0; i < formattedText.Count; i++)
		{
			for (int j = 0; j < formattedText[i].Count; j++)
			{
				formattedText[i][j].y = pageHeight - textHeight + formattedText[i][j].y;
			}
		}
	}
	
	/// <summary>
	/// The TextWord objects in this shared buffer are created anew by GetWordList, so clearing it
	/// leaves the references in formattedText intact.
	/// </summary>
	private static readonly List<TextWord> UpdateFormattedText_words = new List<TextWord>();
	
	private void UpdateFormattedText()
	{
		if (formattedText == null)
		{
			formattedText = new List<List<TextWord>>();
		}
		formattedText.Clear();

		float pageHeight;
		float pageWidth;
		// A Size below 1 on either axis means there is no box, and the 10000 page lets only very
		// long lines wrap.
		if ((Size.x >= 1.0f) && (Size.y >= 1.0f))
		{
			pageHeight = Size.y;
			pageWidth = Size.x;
		}
		else
		{
			pageHeight = 10000;
			pageWidth = 10000;
		}
		
		UpdateFormattedText_words.Clear();
		List<TextWord> words = UpdateFormattedText_words;
		GetWordList(words);

		for (int i = 0; i < words.Count; i++)
		{
			// Words are measured once here with scale applied; later passes only move them.
			words[i].width = Font.GetTextWidth(words[i].text, scale);
			words[i].height = Font.Height * scale.y;
		}

		float currentX = 0.0f;
		float currentHeight = Font.Height * scale.y;
		float currentY = 0.0f;
		int currentLine = 0;
		int currentElement = 0;
		for (int i = 0; i < words.Count; i++)
		{
			// A word other than the first breaks the line when it would reach or pass the page
			// width, or when it starts with '\r'. With page 100 and widths 40, 40 and 30, the
			// third word would end at 110, so it opens a new line at x 0. A word wider than the
			// page still sits alone on its own line.
			var insert = i > 0 && (currentX + words[i].width >= pageWidth || words[i].text[0] == '\r');
			if (insert)
			{
                currentX = 0.0f;
                currentLine += 1;
                // The next line starts one line height times lineSpacing lower, using the tallest
                // word of the line just closed.
                currentY += currentHeight * lineSpacing;
                currentHeight = Font.Height * scale.y;
            }
            
            if (currentLine >= formattedText.Count)
			{
				currentElement = 0;
				formattedText.Add(new List<TextWord>());
			}
			formattedText[currentLine].Add(words[i]);
			words[i].x = currentX;
			words[i].y = currentY;
			if (words[i].height > currentHeight)
			{
				currentHeight = words[i].height;
			}

			currentElement += 1;
			currentX += words[i].width;
		}

		// Left alignment needs no pass, because the wrapping loop already placed the words from x
		// 0.
		switch (Align)
		{
			case Alignment.Center:
				DoAlignCenter(pageWidth);
				break;
			case Alignment.Right:
				DoAlignRight(pageWidth);
				break;
			case Alignment.Justify:
				DoAlignJustify(pageWidth);
				break;
		}
		
		switch (VerticalAlign)
		{
			case VerticalAlignment.Middle:
				DoVAlignMiddle(pageHeight);
				break;
			case VerticalAlignment.Bottom:
				DoVAlignBottom(pageHeight);
				break;
		}
	}

	/// <summary>
	/// Emits one quad per glyph starting at x, y. Each glyph is pulled left by its scaled left
	/// padding and its quad spans its scaled Rect. The pen then moves by Rect width minus right
	/// padding, plus the kerning to the next character. Characters the font lacks are skipped
	/// without moving the pen.
	/// </summary>
	private void AddText(string text, float x, float y, List<KeyValuePair<Vector3, Vector2>> verticesList, List<int> trianglesList)
	{
		for (int i = 0; i < text.Length; i++)
		{
			FlatFont.Character character = Font.FindChar(text[i]);
			
			// Omit not existing characters
			if (character == null) continue;
			
			x -= character.Padding.xMin * scale.x;
			
			// Spaces only advance the pen and add no geometry.
			if (text[i] != ' ')
			{
				int count = verticesList.Count;
				// Vertices go bottom-left, bottom-right, top-left, top-right, each with the
				// matching corner of the glyph's UV rect.
				verticesList.Add(new KeyValuePair<Vector3, Vector2>(new Vector3(x, y, 0), new Vector2(character.UV.x, character.UV.y)));
				verticesList.Add(new KeyValuePair<Vector3, Vector2>(new Vector3(x + scale.x * character.Rect.width, y, 0), new Vector2(character.UV.x + character.UV.width, character.UV.y)));
				verticesList.Add(new KeyValuePair<Vector3, Vector2>(new Vector3(x, y + scale.y * character.Rect.height, 0), new Vector2(character.UV.x, character.UV.y + character.UV.height)));
				verticesList.Add(new KeyValuePair<Vector3, Vector2>(new Vector3(x + scale.x * character.Rect.width, y + scale.y * character.Rect.height, 0), new Vector2(character.UV.x + character.UV.width, character.UV.y + character.UV.height)));
				
				// Two triangles, (0,2,3) and (0,3,1), cover the quad, offset by the vertices
				// already in the list.
				trianglesList.Add(count);
				trianglesList.Add(count+2);
				trianglesList.Add(count+3);
				trianglesList.Add(count);
				trianglesList.Add(count+3);
				trianglesList.Add(count+1);
			}
		
			x = x + (character.Rect.width - character.Padding.xMax) * scale.x;
			
			if (i < (text.Length - 1))
				x += Font.GetKernAmount(text[i], text[i+1]) * scale.x;
		}
	}
	
	/// <summary>
	/// Opens a batch in which changes only set dirty. Calls are not counted, so one EndUpdate
	/// closes the batch however many BeginUpdate calls came before it.
	/// </summary>
	public void BeginUpdate()
	{
		isUpdating = true;
		dirty = false;
	}
	
	/// <summary>
	/// Rebuilds once if anything changed during the batch; without an open batch it does nothing.
	/// </summary>
	public void EndUpdate()
	{
		if (isUpdating)
		{
			isUpdating = false;
			if (dirty)
			{
				UpdateMesh();
			}
		}
	}
	
	public void Dirty()
	{
		if (isUpdating)
		{
			dirty = true;
		}
		else
		{
			UpdateMesh();
		}
	}
	
	private static readonly List<KeyValuePair<Vector3, Vector2>> UpdateMesh_verticesList = new List<KeyValuePair<Vector3, Vector2>>();
	private static readonly List<int> UpdateMesh_trianglesList = new List<int>();
	
	public void UpdateMesh()
	{
		// Skipped during a batch and until both the translated text and the font exist; EndUpdate
		// or a later Dirty rebuilds afterwards.
		if (isUpdating || (translatedText == null) || (font == null))
		{
			return;
		}
		
		var mr = GetComponent<MeshRenderer>();
		if (mr == null)
		{
			mr = gameObject.AddComponent<MeshRenderer>();
		}
		// A material with the FlatFramework/Diffuse shader is created only when the renderer has
		// none.
		if (mr.sharedMaterial == null)
		{
			mr.sharedMaterial = new Material(Shader.Find ("FlatFramework/Diffuse"));
		}
		// The texture and colour go on the shared material, so any other renderer using that same
		// material shows them too.
		mr.sharedMaterial.mainTexture = Font.FontTextureRect.texture;
		mr.sharedMaterial.color = color;
		
		var mf = GetComponent<MeshFilter>();
		if (mf == null)
		{
			mf = gameObject.AddComponent<MeshFilter>();
		}
		if (mf.sharedMesh == null)
		{
			mf.sharedMesh = new Mesh();
		}
		var msh = mf.sharedMesh;
		// The mesh is cleared before new data is set, so the vertex count can change between
		// rebuilds.
		msh.Clear();
		
		UpdateMesh_verticesList.Clear();
		List<KeyValuePair<Vector3, Vector2>> verticesList = UpdateMesh_verticesList;
		UpdateMesh_trianglesList.Clear ();
		List<int> trianglesList = UpdateMesh_trianglesList;
		
		UpdateFormattedText();
		for (int i = 0; i < formattedText.Count; i++)
		{
			for (int j = 0; j < formattedText[i].Count; j++)
			{
				// Flips layout space, where y grows downward, into mesh space, where it grows
				// upward: with Size.y 50, a word at y 0 with height 10 is drawn with its bottom at
				// 40, minus VerticalOffset.
				AddText(formattedText[i][j].text, formattedText[i][j].x, Size.y - formattedText[i][j].y - formattedText[i][j].height - VerticalOffset, verticesList, trianglesList);
			}
		}
		
		Vector3[] verticesArray = new Vector3[verticesList.Count];
		int[] trianglesArray = new int[trianglesList.Count];
		Vector2[] uvsArray = new Vector2[verticesList.Count];
		for (int i = 0; i < verticesList.Count; i++)
		{
			verticesArray[i] = verticesList[i].Key;
			uvsArray[i] = verticesList[i].Value;
		}
		for (int i = 0; i < trianglesList.Count; i++)
		{
			trianglesArray[i] = trianglesList[i];
		}
		// Vertices are set before triangles so that the new indices refer to existing vertices.
		msh.vertices = verticesArray;
		msh.uv = uvsArray;
		msh.triangles = trianglesArray;
	}

	public void Start()
	{
        // translatedText is not serialized, so it is rebuilt from the stored text before the first
        // mesh.
        translatedText = Localisation.Translator.Translate(text);
		UpdateMesh();
	}

	public override void CustomUpdate ()
	{
		base.CustomUpdate();
		
		if (Font == null) return;
		if (string.IsNullOrEmpty(Font.FontTextureURL)) return;
		// Rebuilds whenever the atlas returns a different texture object for the font's URL,
		// including the first time the texture becomes available.
		Atlas.TextureRect tr = Atlas.GetTexture(Font.FontTextureURL);
		if (tr == null) return;
		
		if (tr.texture != previousTexture)
		{
			UpdateMesh();
		}
		previousTexture = tr.texture;
	}
	
}
