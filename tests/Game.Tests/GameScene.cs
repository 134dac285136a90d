using System.Linq;
using HOGFramework;
using HOGFramework.model;
using UnityEngine;

// Helpers for the tests that play the game scene (Program.BuildScene("Game")) through the stand-in's frames
// and Input; a test file takes them with `using static GameScene;`. Points are in the world (= location
// pixels, y up) and go to the screen through CameraController, whatever the screen's size.
static class GameScene
{
	/// <summary>
	/// 30 frames a second: 30 * 10 frames are ten seconds of game time.
	/// </summary>
	public const float FrameTime = 1f / 30f;

	public static GameController GC { get { return GameController.Instance; } }
	public static Player P { get { return Player.currentPlayer; } }

	public static void Frames(int n = 1)
	{
		for (int i = 0; i < n; i++) PlayerLoop.Step(FrameTime);
	}

	// Moves the mouse to a world point (the player's full-screen option sets the screen's size), one frame.
	public static void Move(float x, float y)
	{
		// A world point's offset from the view centre, times the camera scale, taken from the
		// screen centre. The view centre itself lands at the middle of the screen.
		float scale = CameraController.Instance.GetScale();
		Vector2 center = CameraController.ViewCenter;
		Input.SetMousePosition(0.5f * Screen.width + (x - center.x) * scale, 0.5f * Screen.height + (y - center.y) * scale);
		Frames(1);
	}

	public static void Move(Vector2 point)
	{
		Move(point.x, point.y);
	}

	public static void Press(float x, float y)
	{
		// The mouse arrives one frame before the button goes down, so the hover is seen first.
		Move(x, y);
		Input.SetMouseButton(0, true);
		Frames(1);
	}

	public static void Press(Vector2 point)
	{
		Press(point.x, point.y);
	}

	public static void Release()
	{
		// Lets go wherever the mouse is now.
		Input.SetMouseButton(0, false);
		Frames(1);
	}

	public static void Click(float x, float y)
	{
		Press(x, y);
		Release();
	}

	public static void Click(Vector2 point)
	{
		Click(point.x, point.y);
	}

	public static void Click(Widget widget)
	{
		Vector2 center = widget.WorldBoundsStatic.Center;
		Click(center.x, center.y);
	}

	// Clicks the centre of an entity ("Location.Entity") as the game finds it, then runs 5 frames.
	public static void Click(string entityId)
	{
		Vector2 center = GC.GetEntityCenter(Entity(entityId));
		Click(center.x, center.y);
		Frames(5);
	}

	// Presses on one point, moves half way and on to the other, and lets go there.
	public static void Drag(float x, float y, float toX, float toY)
	{
		Press(x, y);
		// The midpoint gives the drag a frame of movement before it reaches the target.
		Move(0.5f * (x + toX), 0.5f * (y + toY));
		Move(toX, toY);
		Release();
	}

	public static void Drag(Vector2 from, Vector2 to)
	{
		Drag(from.x, from.y, to.x, to.y);
	}

	public static void Key(KeyCode key)
	{
		// The key is held for exactly one frame.
		Input.SetKey(key, true);
		Frames(1);
		Input.SetKey(key, false);
		Frames(1);
	}

	// A new game (as the main menu starts it: the player keeps the difficulty) in a fresh game scene, at Intro.
	// The tutorial keeps the first clicks until its Key is picked up: see PickUpKey.
	public static void NewGame(Player.DifficultyMode difficulty = Player.DifficultyMode.Casual)
	{
		PlayerLoop.ClearScene();
		PlayerLoop.Step(FrameTime);
		// A button left down by an earlier test would press in the new scene.
		Input.SetMouseButton(0, false);
		// Set on the old player before it is recreated, so the new one keeps it.
		Player.currentPlayer.Difficulty = difficulty;
		Player.RecreateCurrentPlayer();
		Program.BuildScene("Game");
		Frames(2);
	}

	// The current player's saved game, read again (as a restart reads it) into a fresh game scene; whether it was read.
	public static bool ContinueSavedGame()
	{
		// Read before ClearScene and LoadProfiles replace the player objects.
		string name = P.Name;
		PlayerLoop.ClearScene();
		PlayerLoop.Step(FrameTime);
		Player.LoadProfiles();
		Player.currentPlayer = Player.Players[name];
		bool loaded = P.LoadData();
		Program.BuildScene("Game");
		Frames(2);
		return loaded;
	}

	// The tutorial's one step: the Key, which goes to the inventory once its announcer is clicked away.
	public static void PickUpKey()
	{
		Click(452, 516);	// the Key
		Frames(20);
		Click(100, 100);	// its announcer
		Frames(20);
	}

	public static void GoTo(string locationId)
	{
		P.GoToLocation(locationId);
		Frames(2);
	}

	// An entity by "Location.Entity".
	public static Entity Entity(string id)
	{
		string[] parts = id.Split('.');
		// The id must hold a dot; anything after a second dot is ignored.
		return P.Locations[parts[0]].Entities[parts[1]];
	}

	// A location's meta property, null if it has none.
	public static string Meta(string locationId, string name)
	{
		string value;
		return P.Locations[locationId].MetaProperties.TryGetValue(name, out value) ? value : null;
	}

	// The hint line's text while it shows, else null.
	public static string HintText()
	{
		return GC.IsHintVisible() ? GC.transform.Find("HintLine").GetComponent<HintLine>().Text : null;
	}

	// Whether the host's FinalScreen scene stands (its root object, by name).
	public static bool OnFinalScreen()
	{
		// FindObjectsOfType returns Objects, hence the cast for parent.
		return Object.FindObjectsOfType(typeof(Transform)).Any(t => t.name == "FinalScreen" && ((Transform)t).parent == null);
	}

	// Whether a sound of that clip plays now.
	public static bool Playing(string clipName)
	{
		return AudioManager.Instance.GetComponents<AudioSource>().Any(s => s.isPlaying && s.clip != null && s.clip.name == clipName);
	}
}
