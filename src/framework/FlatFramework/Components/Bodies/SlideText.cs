/*
 * Draws one of several strings in one of several fonts through a TextOut component on the same
 * object. The string and the font are picked by flooring animatedTextIndex and animatedFontIndex.
 * Each CustomUpdate pushes the current values into TextOut, setting most of them only when they
 * differ. Local bounds are a fixed rectangle from the origin to size.
 */
using System;
using FlatFramework;
using System.Collections.Generic;
using UnityEngine;

public class SlideText : Body {
	public float animatedTextIndex;

	public float animatedFontIndex;

	public float align;

	public float verticalAlign;

	public Vector2 textScale;

	public Vector2 size;

	public float lineSpacing;
	
	public List<string> texts = new List<string>();
	
	public List<FlatFont> fonts = new List<FlatFont>();
	
	/// <summary>
	/// Adds the TextOut component on first use when the object has none.
	/// </summary>
	private TextOut TextOut {
		get {
			return GetComponent<TextOut>() ?? gameObject.AddComponent<TextOut>();
		}
	}
	
	/// <summary>
	/// For example, 1.9 selects texts[1]; an index out of range yields null text.
	/// </summary>
	protected string GetText () {
		int index = Mathf.FloorToInt(animatedTextIndex);
		if (index < 0 || index >= texts.Count) return null;
		return texts[index];
	}
	
	protected override FlatBounds GetLocalBoundsStatic () {
		FlatBounds bounds = new FlatBounds();
		bounds.SetMinMax(new Vector2(0, 0), new Vector2(size.x, size.y));
		return bounds;
	}
	
	public int AddText (string text) {
		ReplaceText(texts.Count, text);
		return texts.Count-1;
	}
	
	/// <summary>
	/// An index equal to Count appends; other out-of-range indices throw from the List indexer.
	/// </summary>
	public void ReplaceText (int index, string text) {
		if (index != texts.Count) {
			texts[index] = text;
		} else {
			texts.Add(text);
		}
	}
	
	/// <summary>
	/// Picks a font the same way as GetText; an index out of range yields a null font.
	/// </summary>
	protected FlatFont GetFont () {
		int index = Mathf.FloorToInt(animatedFontIndex);
		if (index < 0 || index >= fonts.Count) return null;
		return fonts[index];
	}
	
	public int AddFont (FlatFont font) {
		ReplaceFont(fonts.Count, font);
		return fonts.Count-1;
	}
	
	public void ReplaceFont (int index, FlatFont font) {
		if (index != fonts.Count) {
			fonts[index] = font;
		} else {
			fonts.Add(font);
		}
	}
	
	public override void CustomUpdate () {
		base.CustomUpdate();
		FlatFont curFont = GetFont();
		string curText = GetText();
		if (curFont != TextOut.Font) TextOut.Font = curFont;
		if (curText != TextOut.Text) TextOut.Text = curText;
		if (lineSpacing != TextOut.LineSpacing) TextOut.LineSpacing = lineSpacing;
		TextOut.Size = size;
		if (!align.Equals(TextOut.Align)) {
			// 0 maps to Left, 1 to Right, 2 to Center and 3 to Justify. For example, 2.5 gives
			// Center, and any other value leaves the alignment as it was.
			switch (Mathf.FloorToInt(align)) {
			case 0:
				TextOut.Align = global::TextOut.Alignment.Left;
				break;
			case 1:
				TextOut.Align = global::TextOut.Alignment.Right;
				break;
			case 2:
				TextOut.Align = global::TextOut.Alignment.Center;
				break;
			case 3:
				TextOut.Align = global::TextOut.Alignment.Justify;
				break;
			}
		}
		if (!verticalAlign.Equals(TextOut.VerticalAlign)) {
			// 0 maps to Top, 1 to Middle and 2 to Bottom; any other value keeps the current
			// vertical alignment.
			switch (Mathf.FloorToInt(verticalAlign)) {
			case 0:
				TextOut.VerticalAlign = global::TextOut.VerticalAlignment.Top;
				break;
			case 1:
				TextOut.VerticalAlign = global::TextOut.VerticalAlignment.Middle;
				break;
			case 2:
				TextOut.VerticalAlign = global::TextOut.VerticalAlignment.Bottom;
				break;
			}
		}
		if (!textScale.x.Equals(TextOut.Scale.x) || !textScale.y.Equals(TextOut.Scale.y)) TextOut.Scale = textScale;
		// Color is assigned on every update, so color animation reaches the text.
		TextOut.Color = calculatedColor;
	}
}
