/*
 * Data for building a font: height, kerning pairs, character entries and the URL of its texture.
 */
using System;

public struct FlatFontDescriptor {

	public int Height;

	public FlatFont.KerningPair[] Pairs;

	public FlatFont.Character[] Characters;

	public String FontTextureURL;

} // struct FlatFontDescriptor
