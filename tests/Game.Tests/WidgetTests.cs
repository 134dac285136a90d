using System;
using System.IO;
using System.Reflection;
using HOGFramework;
using UnityEditor.AssetImporters;
using UnityEngine;
using Xunit;
using static GameScene;

// Widgets, windows, audio, cursor and camera, through the stand-in's frames and Input.
// Points are given in a window root's space (a .wgt's own pixels; the root sits at world (-128, -24)) and
// put on the screen by the camera's rule (ScreenController sets the screen's size in the scene):
// screen = centre + (world - (512, 360)) * scale, scale = min(max(W / 1280, H / 768), min(W / 1024, H / 720)).
// MainMenu.wgt: BtnPlay 540..740 x 420..480, BtnOptions 540..740 x 340..400.
// Options.wgt: Back at 340,144.
public class WidgetTests
{
	// The mouse over a window root's point (x, y).
	static void MoveTo(float x, float y)
	{
		float w = Screen.width, h = Screen.height;
		float scale = Mathf.Min(Mathf.Max(w / 1280, h / 768), Mathf.Min(w / 1024, h / 720));
		// With a 1280x768 screen the scale is min(max(1, 1), min(1.25, 1.067)) = 1, so the root
		// point (640, 384) becomes world (512, 360) and lands on the screen centre (640, 384).
		Input.SetMousePosition(0.5f * Screen.width + (x - 128 - 512) * scale, 0.5f * Screen.height + (y - 24 - 360) * scale);
	}

	// A click at a window root's point (this file's own: GameScene's Click takes a location's world point).
	static void Click(float x, float y)
	{
		MoveTo(x, y);
		// Moving, pressing and releasing each get their own frame, so the widget sees the hover,
		// then the press, then the release as separate changes.
		Frames();
		Input.SetMouseButton(0, true);
		Frames();
		Input.SetMouseButton(0, false);
		Frames();
	}

	// A fresh main menu, revealed, the mouse away from its buttons.
	static void StartMainMenu()
	{
		PlayerLoop.ClearScene();
		PlayerLoop.Step(FrameTime);
		Input.SetMousePosition(0, 0);
		Application.SceneLoader = Program.BuildScene;
		Application.LoadLevel("MainMenu");
		Frames(16);
	}

	static IngameOptions OpenOptions()
	{
		Click(640, 370); // MainMenu/BtnOptions
		// These frames let the options window open before its Instance is read.
		Frames(15);
		return IngameOptions.Instance;
	}

	// Runs the .wgt importer on a test tree (not shipped by the game); its bodies and sounds come from Resources.
	static Widget ImportWidget(string wgt)
	{
		// A unique name keeps tests from writing over each other's file, and the finally block
		// removes it even when the import throws.
		string file = Path.Combine(Path.GetTempPath(), "widget-test-" + Guid.NewGuid().ToString("N") + ".wgt");
		File.WriteAllText(file, wgt);
		try
		{
			const BindingFlags internals = BindingFlags.Instance | BindingFlags.NonPublic;
			// The context's constructor is not public, so it is built by reflection with the file
			// path as its only argument.
			var context = (AssetImportContext)Activator.CreateInstance(typeof(AssetImportContext), internals, null, new object[] { file }, null);
			new WidgetImporter().OnImportAsset(context);
			// The imported root is read back through mainObject, which is not public either.
			var root = (GameObject)typeof(AssetImportContext).GetProperty("mainObject", internals).GetValue(context);
			return root.GetComponent<Widget>();
		}
		finally
		{
			File.Delete(file);
		}
	}

	[Fact]
	public void OpenWindowKeepsTheClickFromTheMenuBelow()
	{
		StartMainMenu();
		OpenOptions();

		Click(640, 450); // where MainMenu/BtnPlay is, under the options' back
		Frames(2);

		// The menu must still be there, because the options window above it took the click.
		Assert.True(MainMenu.Instance != null);
	}

	[Fact]
	public void RootAboveTakesTheClickWhereItIsHitAndEverywhereWhenItBlocks()
	{
		// (the root above blocks input, lies over the button)
		foreach (var (blocks, over) in new[] { (true, false), (false, true) })
		{
			StartMainMenu();
			Widget tip = Widget.InstantiateAndReveal("UI/InventoryTip.wgt"); // a 160x30 root
			// The click lands at world (512, 346). In the first case the tip is away from it but
			// blocks. In the second the tip covers world 500..660 x 330..360, which holds that
			// point.
			tip.position = over ? new Vector3(500, 330, 0) : Vector3.zero; // BtnOptions is at world 412..612 x 316..376
			WidgetController.Instance.PushWidget(new WidgetDescriptor(tip, blocks, false));

			Click(640, 370); // BtnOptions

			Assert.True(IngameOptions.Instance == null);
		}
	}

	[Fact]
	public void DisabledButtonShowsItsDisabledBodyAndIgnoresTheClick()
	{
		StartMainMenu();
		var button = WidgetController.Instance.GetWidgetByPath<Button>("MainMenu/BtnOptions");

		button.Enabled = false;
		Click(640, 370);

		Assert.True(IngameOptions.Instance == null);
		Assert.True(button.DisabledBody.gameObject.activeSelf);
		Assert.False(button.UpBody.gameObject.activeSelf);
	}

	[Fact]
	public void HoverEntersAndLeavesWithTheOverBodyAndTheSound()
	{
		StartMainMenu();
		Widget root = ImportWidget(@"{""ClassName"": ""TGPicture"", ""Name"": ""HoverTest"", ""Widget"": [
			{""ClassName"": ""TGButton"", ""Name"": ""Btn"", ""X"": 100, ""Y"": 100, ""Width"": 80, ""Height"": 40,
			 ""UpGfxURL"": ""UI/Blank.png"", ""OverGfxURL"": ""UI/Blank.png"", ""MouseOverSoundURL"": ""UI/Sounds/Click.ogg""}]}");
		// This is the root's usual place, so MoveTo's mapping holds for this root.
		root.position = new Vector3(-128, -24, 0);
		WidgetController.Instance.PushWidget(new WidgetDescriptor(root));
		var button = root.GetWidgetByPath<Button>("Btn");
		int enters = 0, leaves = 0;
		button.OnMouseEnter = (sender, position) => enters++;
		button.OnMouseLeave = (sender, position) => leaves++;

		// (140, 120) is inside Btn's 100..180 x 100..140, and (300, 120) below is outside it.
		MoveTo(140, 120);
		Frames(2);
		Assert.Equal(1, enters);
		Assert.True(button.OverBody.gameObject.activeSelf && !button.UpBody.gameObject.activeSelf);
		Assert.Contains(AudioManager.Instance.GetComponents<AudioSource>(), s => s.isPlaying && s.clip.name == "Click");

		MoveTo(300, 120);
		Frames(2);
		Assert.Equal(1, leaves);
		Assert.True(button.UpBody.gameObject.activeSelf && !button.OverBody.gameObject.activeSelf);
	}

	[Fact]
	public void ChildWidgetsAreOrderedByDepthThroughContainersThatAreNoWidgets()
	{
		var parent = new GameObject("Parent");
		var container = new GameObject("Container");
		container.transform.parent = parent.transform;
		container.transform.localPosition = new Vector3(0, 0, 5);
		// Nested is not a direct child and sits under a non-widget container, yet it must still be
		// collected.
		var nested = new GameObject("Nested").AddComponent<Image>();	// at z 5 - 4 = 1
		nested.transform.parent = container.transform;
		nested.transform.localPosition = new Vector3(0, 0, -4);
		var direct = new GameObject("Direct").AddComponent<Image>();	// at z 3
		direct.transform.parent = parent.transform;
		direct.transform.localPosition = new Vector3(0, 0, 3);

		var widgets = new System.Collections.Generic.List<Widget>();
		Widget.GetChildWidgets(widgets, parent);
		// Lower z comes first, so nested (z 1) comes before direct (z 3).
		Assert.Equal(new Widget[] { nested, direct }, widgets);
	}

	[Fact]
	public void ButtonUnderAnOpeningWindowSeesTheMouseLeave()
	{
		StartMainMenu();
		var button = WidgetController.Instance.GetWidgetByPath<Button>("MainMenu/BtnOptions");
		int leaves = 0;
		button.OnMouseLeave = (sender, position) => leaves++;

		OpenOptions(); // the mouse stays where the button was, now over the options

		Assert.Equal(1, leaves);
		Assert.True(button.UpBody.gameObject.activeSelf && !button.OverBody.gameObject.activeSelf);
	}

	[Fact]
	public void MusicFadesOutOnChange()
	{
		StartMainMenu();
		AudioManager.AudioEntry music = AudioManager.Instance.PlayMusic(AudioManager.GetClipByUrl("Music/music01_logo.ogg"), 1f, 0f, true, 0.5f);
		Frames(2);
		float volume = music.AudioSource.volume;

		AudioManager.Instance.PlayCueMusic("UI/Sounds/Click.ogg");
		// A few frames after the change, the old music is quieter but still playing. By the later
		// check it has faded out and its source is gone.
		Frames(3);
		Assert.True(music.AudioSource.volume < volume);
		Assert.True(music.AudioSource.isPlaying);
		Assert.True(AudioManager.Instance.IsCueMusic);
		Assert.NotSame(music, AudioManager.Instance.GetCurrentMusicEntry());

		Frames(20);
		Assert.True(music.AudioSource == null);
	}

	[Fact]
	public void PlayingTheSameMusicAgainKeepsItWithoutFading()
	{
		StartMainMenu();
		AudioClip clip = AudioManager.GetClipByUrl("Music/music01_logo.ogg");
		AudioManager.AudioEntry music = AudioManager.Instance.PlayMusic(clip, 1f, 0f, true, 0.5f);
		Frames(2);
		float volume = music.AudioSource.volume;

		// The same clip comes back as the same entry, with no new fade.
		Assert.Same(music, AudioManager.Instance.PlayMusic(clip, 1f, 0f, true, 0.5f));
		Frames(5);

		Assert.Equal(volume, music.AudioSource.volume);
		Assert.True(music.AudioSource.isPlaying);
	}

	[Fact]
	public void CursorBodyFollowsTheMouseAndChangesType()
	{
		StartMainMenu();
		var cursorController = UnityEngine.Object.FindObjectOfType(typeof(CursorController)) as CursorController;
		cursorController.ShowSystemCursor = false;
		// as GameController makes it: the cursors' bodies under a container at the world origin
		var container = new GameObject("Cursor Container").AddComponent<CursorContainer>();
		container.CursorController = cursorController;
		Frames(); // Start makes the system cursors
		cursorController.Cursor = container[CursorType.Pointer];

		MoveTo(640, 384); // world (512, 360)
		Frames(2); // moved in LateUpdate, its transform follows in the next Update
		Assert.Equal(new Vector2(512, 360), (Vector2)cursorController.Cursor.transform.position);

		cursorController.Cursor = container[CursorType.Take];
		Frames();
		Assert.True(container[CursorType.Take].gameObject.activeSelf);
		Assert.False(container[CursorType.Pointer].gameObject.activeSelf);

		// With the system cursor shown, the type is applied to the system cursor instead of a
		// body.
		cursorController.ShowSystemCursor = true;
		cursorController.Cursor = container[CursorType.Take];
		Frames();
		Assert.Equal("TAKE", CustomSysCursors.Name);
	}
}
