using System;
using System.Collections.Generic;
using UnityEngine;

// A bitmap font: glyph cells in one image that is loaded through the atlas. The .font importer
// builds it from a FlatFontDescriptor.
public class FlatFont : MonoBehaviour {

	[Serializable]
	public class Character {
		public char Char;
		public Rect Rect;    // the glyph's cell in the font image, in pixels, y from the image's top
		public Rect Padding; // blank pixels of the cell: xMin on the left, xMax on the right
		public Rect UV;      // the cell in the atlas texture's UV space (y up)
	}

	[Serializable]
	public class KerningPair {
		public char First;
		public char Second;
		public float Amount;
	}

	[SerializeField]
	private int height;
	[SerializeField]
	private Character[] characters = new Character[0];
	[SerializeField]
	private KerningPair[] pairs = new KerningPair[0];
	[SerializeField]
	private string fontTextureURL;

	private Dictionary<char, Character> charMap;
	private Dictionary<int, float> kerning;
	private Atlas.TextureRect uvTextureRect; // the atlas place the UVs were computed for

	public int Height {
		get { return height; }
	}

	public string FontTextureURL {
		get { return fontTextureURL; }
	}

	public Atlas.TextureRect FontTextureRect {
		get { return Atlas.GetTexture(fontTextureURL); }
	}

	/// <summary>
	/// Returns null when the resource is missing or is not a FlatFont.
	/// </summary>
	public static FlatFont GetByUrl(string url) {
		return FlatFramework.Bundles.LoadResource(url, typeof(FlatFont)) as FlatFont;
	}

	public void Load(FlatFontDescriptor descriptor) {
		height = descriptor.Height;
		characters = descriptor.Characters ?? new Character[0];
		pairs = descriptor.Pairs ?? new KerningPair[0];
		fontTextureURL = descriptor.FontTextureURL;
		// The caches are cleared so they rebuild from the new characters and pairs.
		charMap = null;
		kerning = null;
		uvTextureRect = null;
	}

	public Character FindChar(char c) {
		if (charMap == null) {
			charMap = new Dictionary<char, Character>();
			// If a character appears twice, the later entry wins.
			foreach (var character in characters) charMap[character.Char] = character;
		}
		Character result;
		if (!charMap.TryGetValue(c, out result)) return null;
		// UVs are recomputed lazily and only when the atlas place has changed.
		UpdateUV();
		return result;
	}

	public float GetKernAmount(char first, char second) {
		if (kerning == null) {
			kerning = new Dictionary<int, float>();
			// Both chars are packed into one int: 'A' (65) and 'V' (86) give 65 × 65536 + 86 =
			// 4259926. If a pair appears twice, the later one wins.
			foreach (var pair in pairs) kerning[(pair.First << 16) | pair.Second] = pair.Amount;
		}
		float amount;
		return kerning.TryGetValue((first << 16) | second, out amount) ? amount : 0;
	}

	// The advance of text as TextOut lays it out.
	public float GetTextWidth(string text, Vector2 scale) {
		float width = 0;
		for (int i = 0; i < text.Length; i++) {
			var character = FindChar(text[i]);
			if (character == null) continue;
			// A cell 20 wide with padding 2 on the left and 3 on the right advances 15 at scale 1.
			width += (character.Rect.width - character.Padding.xMin - character.Padding.xMax) * scale.x;
			if (i < text.Length - 1) width += GetKernAmount(text[i], text[i + 1]) * scale.x;
		}
		return width;
	}

	private void UpdateUV() {
		var place = FontTextureRect;
		// With no atlas place, the old UVs stay. With the same place, they are already right.
		if (place == null || place == uvTextureRect) return;
		uvTextureRect = place;
		// A place 260 wide with margin 2 leaves 256 for the image.
		float width = place.width - 2*place.margin, height = place.height - 2*place.margin; // the image, within its padding
		foreach (var character in characters) {
			var cell = character.Rect;
			float u = cell.x / width;
			// V flips y: a cell at y 0 and 16 high in a 256-high image gives v = 1 − 16/256 =
			// 0.9375.
			float v = 1f - (cell.y + cell.height) / height;
			character.UV = new Rect(
				place.uvOffset.x + place.uvScale.x * u,
				place.uvOffset.y + place.uvScale.y * v,
				place.uvScale.x * cell.width / width,
				place.uvScale.y * cell.height / height);
		}
	}
}
