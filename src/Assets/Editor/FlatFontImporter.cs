// Imports a .font file (JSON with the fields of FlatFontDescriptor) into a prefab holding a FlatFont.
//
// {
//   "Height": 24,                        the line height, in pixels
//   "FontTextureURL": "Fonts/Main.png",  the image of the glyphs (ResourcesRelative)
//   "Characters": [
//     {"Char": "A", "Rect": [x, y, width, height], "Padding": [left, top, right, bottom]}
//   ],                                   Rect: the glyph's cell in the image, y from the image's top;
//                                        Padding (optional): the blank pixels on each side of the cell
//   "Pairs": [{"First": "A", "Second": "V", "Amount": -2}]   optional: kerning, in pixels
// }
using System.IO;
using LitJson;
using UnityEditor.AssetImporters;
using UnityEngine;

[ScriptedImporter(1, "font")]
public class FlatFontImporter : ScriptedImporter
{
	public override void OnImportAsset(AssetImportContext ctx)
	{
		JsonData data = JsonMapper.ToObject(File.ReadAllText(ctx.assetPath));
		var descriptor = new FlatFontDescriptor();
		descriptor.Height = data["Height"].AsInt32();
		descriptor.FontTextureURL = data["FontTextureURL"].ToString();

		JsonData characters = data["Characters"];
		// "Characters" is required; a font without it fails to import.
		descriptor.Characters = new FlatFont.Character[characters.Count];
		for (int i = 0; i < characters.Count; i++)
		{
			JsonData c = characters[i];
			var character = new FlatFont.Character();
			// Only the first character is used. An empty "Char" throws.
			character.Char = c["Char"].ToString()[0];
			character.Rect = new Rect(c["Rect"][0].AsSingle(), c["Rect"][1].AsSingle(), c["Rect"][2].AsSingle(), c["Rect"][3].AsSingle());
			if (c.Exists("Padding"))
			{
				// Padding [1, 2, 3, 4] gives Rect(1, 2, 2, 2), whose xMax is 3 and yMax is 4.
				JsonData p = c["Padding"];
				// xMin = left, xMax = right, yMin = top, yMax = bottom
				character.Padding = new Rect(p[0].AsSingle(), p[1].AsSingle(), p[2].AsSingle() - p[0].AsSingle(), p[3].AsSingle() - p[1].AsSingle());
			}
			descriptor.Characters[i] = character;
		}

		// Without "Pairs" the array is empty, never null.
		int pairCount = data.Exists("Pairs") ? data["Pairs"].Count : 0;
		descriptor.Pairs = new FlatFont.KerningPair[pairCount];
		for (int i = 0; i < pairCount; i++)
		{
			JsonData p = data["Pairs"][i];
			var pair = new FlatFont.KerningPair();
			pair.First = p["First"].ToString()[0];
			pair.Second = p["Second"].ToString()[0];
			pair.Amount = p["Amount"].AsSingle();
			descriptor.Pairs[i] = pair;
		}

		var go = new GameObject(Path.GetFileNameWithoutExtension(ctx.assetPath));
		// Load also drops the font's cached lookups, so they rebuild from this descriptor.
		go.AddComponent<FlatFont>().Load(descriptor);
		ctx.AddObjectToAsset("Font", go);
		ctx.SetMainObject(go);
	}
}
