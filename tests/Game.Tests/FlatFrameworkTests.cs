using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// The FlatFramework through the game's own classes: .ani animations from Resources, SlideFilm,
// TextOut, the runtime atlas and Sprite hit tests. Their resources are test data, under
// TestAssets/Resources/FlatTests; Resources reads them while a test runs.
public class FlatFrameworkTests : IDisposable
{
	/// <summary>
	/// The game's data path, set back in Dispose so later tests read the game's Resources.
	/// </summary>
	readonly string gameDataPath;

	public FlatFrameworkTests()
	{
		gameDataPath = Application.dataPath;
		// Atlas reads the game's AtlasSettings once, in its static constructor: let it do so from the game's Resources.
		RuntimeHelpers.RunClassConstructor(typeof(Atlas).TypeHandle);
		// Set only after the Atlas class constructor has run, so from here on Resources reads the
		// test assets.
		Application.dataPath = FindTestAssets();
		PlayerLoop.ClearScene();
		// One step on an empty scene, so every test starts from the same clean frame.
		PlayerLoop.Step(0.01f);
	}

	public void Dispose()
	{
		PlayerLoop.ClearScene();
		Application.dataPath = gameDataPath;
	}

	static string FindTestAssets()
	{
		// Walks up from the output folder to the first TestAssets that holds Resources/FlatTests,
		// and throws if no parent has one.
		for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
		{
			string assets = Path.Combine(dir.FullName, "TestAssets");
			if (Directory.Exists(Path.Combine(assets, "Resources", "FlatTests"))) return assets;
		}
		throw new DirectoryNotFoundException("TestAssets/Resources/FlatTests above " + AppContext.BaseDirectory);
	}

	/// <summary>
	/// With the default dt of 0.01 s, n frames are n hundredths of a second: Frames(25) is 0.25 s.
	/// </summary>
	static void Frames(int count, float dt = 0.01f)
	{
		for (int i = 0; i < count; i++) PlayerLoop.Step(dt);
	}

	[Fact]
	public void AniFromResourcesMovesAndColoursItsBodyThenStopsAtItsEnd()
	{
		var animation = Body.GetByUrl("FlatTests/Move.ani").GetComponent<FlatAnimation>();
		int stopped = 0;
		animation.Stopped += () => stopped++;
		var channel = animation.GetChannel<BodyAnimationChannel>("Pic");
		var film = channel.SlideFilm;
		// the keys set at import are the channel's own curves in every instance
		Assert.Equal(3, channel.AnimationCurves["position.x"].length);

		Frames(25); // 0.25 s: half way to the 0.5 s key
		Assert.True(animation.IsPlaying);
		// 50 and 25 are half of the 100 and 50 that hold from the 0.5 s key on.
		Assert.Equal(50, film.position.x, 0.01f);
		Assert.Equal(25, film.position.y, 0.01f);
		Assert.Equal(0.5f, film.color.g, 0.01f);
		Assert.Equal(0.75f, film.color.a, 0.01f);

		Frames(50); // 0.75 s: the last value holds until the 1 s key
		var sprite = film.GetBody();
		Assert.IsType<Sprite>(sprite);
		Assert.Equal(100, sprite.transform.position.x, 0.01f);
		Assert.Equal(50, sprite.transform.position.y, 0.01f);
		Assert.Equal(new Color(1, 0, 0, 0.5f), sprite.calculatedColor);
		Assert.True(animation.IsPlaying);
		Assert.Equal(0, stopped);

		// 30 more frames reach 1.05 s, past the 1 s end, so the animation stops and Stopped fires
		// once.
		Frames(30);
		Assert.False(animation.IsPlaying);
		Assert.Equal(1, stopped);
		Assert.Equal(new Vector2(100, 50), (Vector2)film.position);
		// Frames after the end must not raise Stopped again.
		Frames(10);
		Assert.Equal(1, stopped);
	}

	[Fact]
	public void LoopedAniStartsOverAtItsEndAtItsSpeed()
	{
		var animation = Body.GetByUrl("FlatTests/Loop.ani").GetComponent<FlatAnimation>();
		int stopped = 0;
		animation.Stopped += () => stopped++;
		var film = animation.GetChannel<BodyAnimationChannel>("Pic").SlideFilm;

		Frames(75); // 0.75 s at speed 2: 1.5 s into a 1 s clip
		Assert.True(animation.IsPlaying);
		Assert.Equal(0, stopped);
		// 1.5 s into a 1 s clip is 0.5 s into its second run, where x is 50 again.
		Assert.Equal(50, film.position.x, 0.1f);
	}

	[Fact]
	public void SlideFilmShowsTheBodyItsIndexNames()
	{
		var animation = Body.GetByUrl("FlatTests/Frames.ani").GetComponent<FlatAnimation>();
		var film = animation.GetChannel<BodyAnimationChannel>("Film").SlideFilm;
		Assert.Equal(2, film.bodies.Count);
		Body red = film.bodies[0], green = film.bodies[1];

		Frames(25); // 0.25 s: index 0
		Assert.Same(red, film.GetBody());
		Assert.True(red.gameObject.active);
		Assert.False(green.gameObject.active);

		Frames(50); // 0.75 s: index 1 from 0.5 s, held until the next key at 1 s
		Assert.Same(green, film.GetBody());
		Assert.False(red.gameObject.active);
		Assert.True(green.gameObject.active);
		// The film's bounds are those of the body it shows now: green, 16x8.
		Assert.Equal(new Vector2(16, 8), film.LocalBoundsStatic.Size);

		Frames(50); // 1.25 s: index 0 again
		Assert.Same(red, film.GetBody());
		Assert.True(red.gameObject.active);
		Assert.False(green.gameObject.active);
	}

	[Fact]
	public void TextOutWrapsTextInItsBox()
	{
		var text = new GameObject("Text").AddComponent<TextOut>();
		// The settings between BeginUpdate and EndUpdate apply together; the frame after them lays
		// the text out.
		text.BeginUpdate();
		text.Font = FlatFont.GetByUrl("FlatTests/Test.font"); // a, b, c 6 px wide, space 4 px, lines 10 px
		text.Scale = Vector2.one;
		text.LineSpacing = 1;
		text.Size = new Vector2(40, 100);
		text.Text = "aa bb cc"; // "aa " and "bb " fill 32 px; "cc" would end at 44
		text.EndUpdate();
		Frames(1);
		Assert.Equal(2, text.LinesCount);

		// The later Text changes are read back with no frame in between.
		text.Text = "a\rb"; // a line break
		Assert.Equal(2, text.LinesCount);
		// "a b" is 6 + 4 + 6 = 16 px, well inside 40, so one line.
		text.Text = "a b";
		Assert.Equal(1, text.LinesCount);
	}

	[Fact]
	public void AtlasPacksTwoImagesOnOnePageAndReturnsTheirUVs()
	{
		Atlas.TextureRect wide = Atlas.GetTexture("FlatTests/Atlas/Wide.png"); // 100x60 blue
		Atlas.TextureRect tall = Atlas.GetTexture("FlatTests/Atlas/Tall.png"); // 20x50 yellow
		// Both images sit on the same page texture.
		Assert.Same(wide.texture, tall.texture);
		Texture2D page = wide.texture;

		foreach (var (place, width, height, colour) in new[] { (wide, 100, 60, new Color(0, 0, 1, 1)), (tall, 20, 50, new Color(1, 1, 0, 1)) })
		{
			// the UVs cover the whole image, and the padding around it repeats its edge
			int left = Mathf.RoundToInt(place.uvOffset.x * page.width), bottom = Mathf.RoundToInt(place.uvOffset.y * page.height);
			int right = Mathf.RoundToInt((place.uvOffset.x + place.uvScale.x) * page.width);
			int top = Mathf.RoundToInt((place.uvOffset.y + place.uvScale.y) * page.height);
			Assert.Equal(width, right - left);
			Assert.Equal(height, top - bottom);
			// The read reaches one pixel past each side, so at least a 1 px padding must repeat
			// the edge colour.
			foreach (Color pixel in page.GetPixels(left - 1, bottom - 1, right - left + 2, top - bottom + 2))
				Assert.Equal(colour, pixel);
		}
		// A name without its .png extension finds the same rect.
		Assert.Same(wide, Atlas.GetTexture("FlatTests/Atlas/Wide"));
		// A Body made from the image is sized in its pixels: 100x60.
		Assert.Equal(new Vector2(100, 60), Body.GetByUrl("FlatTests/Atlas/Wide.png").GetComponent<Body>().LocalBoundsStatic.Size);

		// Assert.Throws wants exactly Exception, not a subclass.
		Assert.Throws<Exception>(() => Atlas.GetTexture("FlatTests/Atlas/Missing.png"));
	}

	[Fact]
	public void SpriteHitsWhereItsImageIsOpaque()
	{
		// an image from Resources (through the hit maps): opaque in its bottom-left 4x4 of 8x8
		var fromUrl = Body.GetByUrl("FlatTests/Mask.png").GetComponent<Sprite>();
		// Placed at (10, 20), its opaque part covers x 10 to 14 and y 20 to 24 in the world.
		fromUrl.position = new Vector3(10, 20, 0);
		// a texture made in memory: one opaque pixel at (1, 0)
		var texture = new Texture2D(2, 2);
		// SetPixels fills rows from the bottom left, so the second colour is pixel (1, 0).
		texture.SetPixels(new[] { new Color(1, 1, 1, 0), Color.white, new Color(1, 1, 1, 0), new Color(1, 1, 1, 0) });
		var fromTexture = new GameObject("Texture").AddComponent<Sprite>();
		fromTexture.Content = texture;
		// Scaled by 10, pixel (1, 0) covers x 10 to 20 and y 0 to 10: (15, 5) hits, while (5, 5)
		// and (15, 15) miss.
		fromTexture.scale = new Vector2(10, 10);
		// an atlas name that the atlas does not find: nothing to show or hit
		var unknown = new GameObject("Unknown").AddComponent<Sprite>();
		unknown.Content = "";
		Frames(1);
		Assert.False(unknown.HitParent(Vector2.zero));

		Assert.True(fromUrl.HitParent(new Vector2(11, 21)));
		Assert.True(fromUrl.HitParent(new Vector2(13.5f, 23.5f)));
		Assert.False(fromUrl.HitParent(new Vector2(14.5f, 21))); // right half: transparent
		Assert.False(fromUrl.HitParent(new Vector2(11, 24.5f))); // top half: transparent
		Assert.False(fromUrl.HitParent(new Vector2(9.5f, 21))); // outside

		Assert.True(fromTexture.HitParent(new Vector2(15, 5)));
		Assert.False(fromTexture.HitParent(new Vector2(5, 5)));
		Assert.False(fromTexture.HitParent(new Vector2(15, 15)));
	}
}
