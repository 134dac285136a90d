/*
 * Plays the game scene through the GameScene helpers: most tests start a NewGame, call PickUpKey
 * so the tutorial lets go of the clicks, then click or hover world points, step frames and check
 * the Player model, the GameController and the location views. The timings are in frames of 1/30
 * s, so Frames(30) is one second. Some tests change the saved game on disk and read it back
 * through ContinueSavedGame. The last tests work on the model alone: a StateQueue fed with
 * LoggingState, and a FlowChannel saved to JSON and loaded again.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using HOGFramework;
using HOGFramework.model;
using UnityEngine;
using Xunit;
using static GameScene;

// The game scene (Program.BuildScene("Game")) on the shipped data in Resources/Game: Intro (Key, Well,
// exit to IntroRoad), IntroRoad (Signpost, exits), Hall (Coin, Gem, Door, Baron, Ghost, Mirror, Chest
// close-up), Study (hidden-object list), Cellar (FROG). Points are in the world (= location pixels, y up).
public class GameSceneTests
{
	// Opens the sliding inventory and puts its first item on the cursor.
	static void TakeFirstInventoryItem()
	{
		// Resting the mouse near the bottom for 30 frames (one second) lets the sliding inventory
		// open before its first cell is clicked.
		Move(300, 15);
		Frames(30);
		Click(GC.hud.GetWidgetByPath("InvArea/Inv/Obj01"));
	}

	/// <summary>
	/// Looks only at direct children, in order, and returns the first one that has a T, or null if
	/// none has.
	/// </summary>
	static T Child<T>(Component parent) where T : Component
	{
		return Enumerable.Range(0, parent.transform.childCount).Select(i => parent.transform.GetChild(i).GetComponent<T>())
			.FirstOrDefault(c => c != null);
	}

	[Fact]
	public void ALocationShowsItsEntities()
	{
		NewGame();

		LocationVC vc = GC.GetTopmostLocationVC();
		Assert.Equal("Intro", vc.Location.ID);
		// Only children with an EntityVC count, and the names are sorted, so the order of the
		// children does not matter.
		var shown = Enumerable.Range(0, vc.transform.childCount).Select(i => vc.transform.GetChild(i))
			.Where(t => t.GetComponent<EntityVC>() != null).Select(t => t.name).ToArray();
		Assert.Equal(new[] { "Background", "Key", "ToRoad", "Well" }, shown.Order());
		Body key = vc.GetEntityVC(Entity("Intro.Key")).GetComponent<EntityLocationAppearenceVC>().Graphics;
		Assert.True(key.gameObject.activeInHierarchy);
		// The Key is 64x32 px from (420, 500); its centre, (452, 516), is the point PickUpKey
		// clicks.
		Assert.Equal(new Vector2(420, 500), key.WorldBoundsStatic.Min);
		Assert.Equal(new Vector2(484, 532), key.WorldBoundsStatic.Max);
	}

	[Fact]
	public void TheTutorialSteersTheFirstClicks()
	{
		NewGame();
		var pointer = Child<TutorialUI>(GC);
		Assert.True(pointer.Active);
		Assert.Equal(GC.GetEntityCenter(Entity("Intro.Key")), pointer.Position);

		// While the tutorial's step is the Key, a click on the exit does nothing, so the player
		// stays at Intro.
		Click(900, 350);	// the exit: not the tutorial's step
		Frames(5);
		Assert.Equal("Intro", P.CurrentLocation.ID);

		PickUpKey();
		Assert.Null(P.Tutorial.GetNextItem());
		Assert.False(pointer.Active);
		Assert.Contains(Entity("Intro.Key"), P.Inventory.Entities);
	}

	[Fact]
	public void AClickOnAnExitGoesToAnotherLocationAndSaves()
	{
		NewGame();
		PickUpKey();
		LocationVC introVC = GC.GetTopmostLocationVC();

		Click(900, 350);
		Frames(5);

		Assert.Equal("IntroRoad", P.CurrentLocation.ID);
		Assert.Equal("IntroRoad", GC.GetTopmostLocationVC().Location.ID);
		// Unity's == counts a destroyed object as null, so this checks that Intro's view went away
		// with the move.
		Assert.True(introVC == null);
		// The save folder is named by the player's name through EncodeTo64; the Profile JSON must
		// already hold the new location.
		string folder = Path.Combine(Application.persistentDataPath, HOGFramework.Utils.EncodeTo64(P.Name));
		using (var profile = JsonDocument.Parse(File.ReadAllText(Path.Combine(folder, "Profile"))))
			Assert.Equal("IntroRoad", profile.RootElement.GetProperty("CurrentLocation").GetString());
		Assert.True(File.Exists(Path.Combine(folder, "Hall.loc")));
	}

	[Fact]
	public void AnEntityPickedUpToTheInventoryShowsItsAnnouncer()
	{
		NewGame();
		Entity key = Entity("Intro.Key");

		Click(452, 516);
		Frames(20);
		// While the announcer shows, the Key has left the location but is not yet in the
		// inventory; it arrives only once the announcer is clicked away.
		Assert.IsType<InventoryEntityAnnouncer>(GC.EntityAnouncers.Single());
		Assert.False(P.CurrentLocation.EntitiesInLocation.Contains(key));
		Assert.DoesNotContain(key, P.Inventory.Entities);

		Click(100, 100);
		Frames(20);
		Assert.Empty(GC.EntityAnouncers);
		Assert.Contains(key, P.Inventory.Entities);

		// The Well has no inventory look, yet Add still puts it in the inventory's entity list.
		Entity well = Entity("Intro.Well");	// nothing to show in the inventory: it takes no cell
		P.Inventory.Add(well);
		Frames(5);
		Assert.Contains(well, P.Inventory.Entities);
	}

	[Fact]
	public void AGenericPickUpLeavesTheLocationAndCounts()
	{
		NewGame();
		PickUpKey();
		GoTo("Hall");
		Entity coin = Entity("Hall.Coin");

		Click(320, 320);
		Frames(40);

		// A plain pick-up counts at once, removes both the entity and its view, and shows no
		// announcer.
		Assert.Equal(1, coin.PickupCount);
		Assert.False(P.CurrentLocation.EntitiesInLocation.Contains(coin));
		Assert.Null(GC.GetTopmostLocationVC().GetEntityVC(coin));
		Assert.Empty(GC.EntityAnouncers);
	}

	[Fact]
	public void AZoomPickUpShowsTheEntityUntilClicked()
	{
		NewGame();
		PickUpKey();
		GoTo("Hall");
		Entity gem = Entity("Hall.Gem");

		Click(380, 320);
		Frames(20);
		Assert.IsType<ZoomEntityAnnouncer>(GC.EntityAnouncers.Single());
		// A zoom pick-up is counted only when its announcer is clicked away, not when it is first
		// clicked.
		Assert.Equal(0, gem.PickupCount);

		Click(100, 100);
		Frames(20);
		Assert.Empty(GC.EntityAnouncers);
		Assert.Equal(1, gem.PickupCount);
		Assert.False(P.CurrentLocation.EntitiesInLocation.Contains(gem));
	}

	[Fact]
	public void AnInventoryItemUsedOnAnEntityGivesItsReaction()
	{
		NewGame();
		PickUpKey();
		GoTo("IntroRoad");
		Click(520, 360);	// the Signpost: a thought, then the objective
		Frames(5);
		Assert.Contains("The road leads to the old tower.", HintText());
		// Waits up to 300 frames (10 s) for the objective; ?? "" covers the frames in which no
		// hint line shows and HintText gives null.
		for (int i = 0; i < 30 * 10 && !(HintText() ?? "").Contains("Open the door"); i++) Frames(1);
		Assert.Contains("Open the door of the hall.", HintText());
		GoTo("Hall");

		TakeFirstInventoryItem();
		// P.Cursor holds the taken entity itself until it is used.
		Assert.Equal(Entity("Intro.Key"), P.Cursor);
		Click(520, 400);	// the Door
		Frames(5);

		Assert.Null(P.Cursor);
		Assert.DoesNotContain(Entity("Intro.Key"), P.Inventory.Entities);
		Assert.Contains("The door opens.", HintText());
		Assert.Contains("Door", P.JournalEntries);
		Assert.Equal(PlayerObjective.ObjectiveState.Completed, P.Objectives.Single(o => o.ID == "Door").State);
	}

	[Fact]
	public void AnExitAndAPickUpShowTheirCursorsWhileHovered()
	{
		NewGame();
		Move(452, 516);	// the Key
		// Hovering the Key shows the Take cursor; after the pick-up the mouse rests at (100, 100)
		// on nothing, so there is no cursor.
		Assert.Equal(GC.CursorContainer[CursorType.Take], GC.Cursor);
		PickUpKey();
		Assert.Null(GC.Cursor);

		Move(880, 350);	// the way to the road
		Assert.Equal("MoveRight", GC.Cursor.name);
		// The exit's cursor is named MoveRight and shows the exit's caption as the first text of
		// its SlideText.
		Assert.Equal("Road", GC.Cursor.transform.Find("Caption").GetComponent<SlideText>().texts[0]);
		Move(600, 100);
		Assert.Null(GC.Cursor);
	}

	[Fact]
	public void AWrongUseGivesAnErrorMessage()
	{
		NewGame();
		PickUpKey();

		TakeFirstInventoryItem();
		Assert.Equal(Entity("Intro.Key"), P.Cursor);
		Click(200, 320);	// the Well: nothing to do with the Key
		Frames(5);

		Assert.Null(P.Cursor);
		Assert.Contains(Entity("Intro.Key"), P.Inventory.Entities);
		// Either failure message passes; the Key stays in the inventory, but it leaves the cursor.
		Assert.Contains(HintText(), new[] { "That doesn't work.", "I can't use it here." });
	}

	[Fact]
	public void ACloseUpOpensAndCloses()
	{
		NewGame();
		PickUpKey();
		GoTo("Hall");

		Click(150, 350);	// the Chest
		Frames(5);
		Assert.Equal("HallChest", P.CurrentCloseUpLocation.ID);
		Assert.IsType<CloseupVC>(GC.GetTopmostLocationVC());
		// The Baron lies under the open close-up, but the close-up takes the click, so no speech
		// bubble opens.
		Click(610, 450);	// the Baron under the close-up: the close-up keeps the click
		Frames(5);
		Assert.Equal("HallChest", P.CurrentCloseUpLocation.ID);
		Assert.True(SpeechBubble.Instance == null);

		Click(100, 650);	// outside the close-up
		Frames(5);
		Assert.Null(P.CurrentCloseUpLocation);
		Assert.Equal("Hall", GC.GetTopmostLocationVC().Location.ID);
	}

	[Fact]
	public void ACloseUpWithoutABackEntityClosesOnAClick()
	{
		NewGame();
		PickUpKey();
		string folder = Path.Combine(Application.persistentDataPath, HOGFramework.Utils.EncodeTo64(P.Name));
		// Each pass writes Box.loc after P.Save, so the file is exactly as written here when
		// ContinueSavedGame reads the save back; its ClassName picks the view: PuzzleScript gives
		// CloseupPuzzleVC, LocationScript gives CloseupVC.
		foreach (string script in new[] { "LocationScript", "PuzzleScript" }) {
			P.Save();
			File.WriteAllText(Path.Combine(folder, "Box.loc"), "{\"ID\": \"Box\", \"ClassName\": \"" + script + "\", \"EntitiesInLocation\": []}");
			Assert.True(ContinueSavedGame());

			P.CloseUpLocation("Box");
			Frames(5);
			Assert.IsType(script == "PuzzleScript" ? typeof(CloseupPuzzleVC) : typeof(CloseupVC), GC.GetTopmostLocationVC());
			// The box has no entities, so this click lands on nothing in it and closes the
			// close-up.
			Click(500, 400);
			Frames(5);
			Assert.Null(P.CurrentCloseUpLocation);
		}
	}

	[Fact]
	public void AHiddenObjectListIsPlayedToItsEndWithItsPages()
	{
		NewGame();
		PickUpKey();
		GoTo("Study");
		var list = Assert.IsType<EntityListLocationObjectiveVC>(GC.LocationObjectiveVC);
		Frames(2);
		// The items stand at x = 170 + 120 i, y = 220: 170, 290 and 410 for the first page's three
		// items, then 530 and 650 for the second page's two.
		Assert.Equal(new[] { "Item 0", "Item 1", "Item 2" }, list.EntityLabels.Where(l => l.Active).Select(l => l.Text).Order());

		for (int i = 0; i < 3; i++) { Click(170 + i * 120, 220); Frames(40); }
		Assert.Equal(new[] { "Item 3", "Item 4" }, list.EntityLabels.Where(l => l.Active).Select(l => l.Text).Order());

		for (int i = 3; i < 5; i++) { Click(170 + i * 120, 220); Frames(40); }
		Frames(5);
		Assert.Null(P.CurrentLocation.CurrentObjective);
		Assert.IsType<LocationNoObjectiveVC>(GC.LocationObjectiveVC);
		// Finishing the last page gives Lens as a reward, announced first; only the click on its
		// announcer puts it in the inventory.
		Click(100, 100);	// the last page's reward, announced
		Frames(20);
		Assert.Contains(Entity("Study.Lens"), P.Inventory.Entities);
	}

	[Fact]
	public void AFROGObjectiveCollectsItsFragments()
	{
		NewGame();
		PickUpKey();
		GoTo("Cellar");
		Assert.IsType<FROGObjectiveVC>(GC.LocationObjectiveVC);

		// The same x positions as the Study list: 170, 290 and 410 pick the three shards.
		for (int i = 0; i < 3; i++) { Click(170 + i * 120, 220); Frames(40); }
		Click(100, 100);	// the vase's announcer
		Frames(20);

		Assert.All(new[] { "Shard0", "Shard1", "Shard2" }, id => Assert.Equal(1, Entity("Cellar." + id).PickupCount));
		Assert.Null(P.CurrentLocation.CurrentObjective);
		Assert.Contains(Entity("Cellar.Vase"), P.Inventory.Entities);
		Assert.IsType<LocationNoObjectiveVC>(GC.LocationObjectiveVC);
	}

	[Fact]
	public void TheHintButtonShowsAHintAndRecharges()
	{
		NewGame();
		Widget button = GC.hud.GetWidgetByPath("Right/BtnHint");

		Click(button);
		Assert.Contains("Pick this up", HintText());
		// The hint marks one target and turns the button off; after 10 s it is still off, and the
		// loop waits up to 60 s more for it to come back.
		Assert.Equal(1, GC.transform.Find("Hint Targets").childCount);
		Assert.False(button.Active);
		Frames(30 * 10);
		Assert.False(button.Active);	// still recharging

		for (int i = 0; i < 30 * 60 && !button.Active; i++) Frames(1);
		Assert.True(button.Active);
	}

	[Fact]
	public void SixMissesInFiveSecondsFreezeTheCursor()
	{
		NewGame(Player.DifficultyMode.Challenge);
		PickUpKey();
		GoTo("Study");

		// Each Click runs three frames, so six clicks take 18 frames (0.6 s), well within five
		// seconds; on Challenge the fifth miss is not enough, the sixth freezes the cursor.
		for (int i = 0; i < 5; i++) Click(600, 500);	// empty space
		Assert.False(GC.MissPunishment.Active);
		Click(600, 500);
		Assert.True(GC.MissPunishment.Active);
		Assert.Equal(GC.CursorContainer[CursorType.Frozen], GC.Cursor);
		Click(170, 220);	// an item: the punishment keeps the click
		Assert.Equal(0, Entity("Study.Item0").PickupCount);

		// 180 frames are six seconds, and after them the punishment has ended and the cursor is
		// free again.
		Frames(30 * 6);
		Assert.False(GC.MissPunishment.Active);
		Assert.Null(GC.Cursor);
	}

	[Fact]
	public void ACutscenePlaysWithSubtitlesAndCanBeSkipped()
	{
		NewGame();
		PickUpKey();
		GoTo("Hall");

		Click(890, 340);	// the Mirror
		Frames(3);
		Assert.False(Cutscene.IsFinished());
		// While the cutscene plays, the HUD controls are hidden; 45 frames (1.5 s) later the
		// subtitles show the next line.
		Assert.False(GC.hud.ControlsContainer.Active);
		var subtitles = GC.transform.Find("Cutscene/Back/Subtitles").GetComponent<Label>();
		Assert.Contains("The mirror shows the tower.", subtitles.Text);
		Frames(45);
		Assert.Contains("Then it goes dark.", subtitles.Text);

		// Escape skips the cutscene and empties the location's main channel, and it opens no
		// in-game menu.
		Key(KeyCode.Escape);
		Frames(2);
		Assert.True(Cutscene.IsFinished());
		Assert.True(GC.hud.ControlsContainer.Active);
		Assert.True(P.CurrentLocation.LocationScript.MainChannel.IsEmpty());
		Assert.True(IngameMenu.Instance == null);
	}

	[Fact]
	public void ASpeechACharacterAnimationAndAThoughtPlay()
	{
		NewGame();
		PickUpKey();
		GoTo("Hall");
		Entity ghost = Entity("Hall.Ghost");
		// The Ghost is hidden until the Baron's speech ends; then it fades in, below full alpha at
		// first and opaque 40 frames later.
		Assert.False(ghost.LocationAppearence.Enabled);

		Click(610, 450);	// the Baron
		Frames(5);
		Widget text = SpeechBubble.Instance["Speech/SpeechBubble/Text"];
		Assert.Contains("Welcome to my hall.", (text as Label).Text);
		Click(SpeechBubble.Instance["Speech/SpeechBubble/BtnNext"]);
		Frames(5);
		Assert.Contains("Beware of the ghost.", (text as Label).Text);
		Click(SpeechBubble.Instance["Speech/SpeechBubble/BtnNext"]);
		Frames(5);
		Assert.True(SpeechBubble.Instance == null);

		Assert.True(ghost.LocationAppearence.Enabled);
		Assert.True(ghost.LocationAppearence.Color.a < 1f);
		Frames(40);
		Assert.Equal(1f, ghost.LocationAppearence.Color.a);
		Assert.Contains("A ghost!", HintText());
	}

	// A location script of the test's own, restored as a saved game restores one ("Script" in its JSON).
	public class HandlerProbe : LocationScript
	{
		/// <summary>
		/// Holds the names of the handlers called, in order; the test expects a click on the Door
		/// to reach these two methods by name.
		/// </summary>
		public readonly System.Collections.Generic.List<string> Calls = new System.Collections.Generic.List<string>();

		public HandlerProbe(Location location) : base(location) { }

		public void Door_MouseDown() { Calls.Add("Door_MouseDown"); }

		public void Door_MouseUp() { Calls.Add("Door_MouseUp"); }
	}

	[Fact]
	public void AClickGoesToTheTopmostEntityAndItsHandlersUnlessInputIsBlocked()
	{
		NewGame();
		PickUpKey();
		// The script's Type is the probe's assembly-qualified name, and an empty MainChannel
		// leaves no queued states.
		P.Locations["Hall"].LoadScriptFromJson(LitJson.JsonMapper.ToObject(
			"{\"Script\": {\"Type\": \"" + typeof(HandlerProbe).AssemblyQualifiedName + "\", \"MainChannel\": []}}"));
		GoTo("Hall");
		var probe = (HandlerProbe)P.CurrentLocation.LocationScript;

		// With mouse input blocked, neither the Coin's pick-up nor the Door's handlers may run.
		GC.BlockMouseInput = true;
		Click(320, 320);	// the Coin
		Click(520, 400);	// the Door
		Frames(5);
		Assert.Equal(0, Entity("Hall.Coin").PickupCount);
		Assert.Empty(probe.Calls);

		GC.BlockMouseInput = false;
		Click(520, 400);
		Assert.Equal(new[] { "Door_MouseDown", "Door_MouseUp" }, probe.Calls);

		// At (590, 400) the Baron stands in front of the Door, so only the Baron gets the click
		// and Calls stays at two.
		Click(590, 400);	// the Baron, in front of the Door
		Frames(5);
		Assert.NotNull(SpeechBubble.Instance);
		Assert.Equal(2, probe.Calls.Count);
	}

	// A state that logs its calls; it asks for teardown in Setup (done at once) or after some updates.
	class LoggingState : State
	{
		readonly string name;
		readonly System.Collections.Generic.List<string> log;
		/// <summary>
		/// Counts the updates left before the state asks for teardown; 0 at construction means it
		/// is done already in Setup.
		/// </summary>
		int updatesLeft;

		public LoggingState(string name, System.Collections.Generic.List<string> log, int updates)
		{
			this.name = name;
			this.log = log;
			updatesLeft = updates;
		}

		public override void Setup()
		{
			base.Setup();
			log.Add(name + ".Setup " + Status);
			// A state done in Setup never gets an Update; the queue tears it down and sets up the
			// next one.
			if (updatesLeft == 0) Status = StateStatus.NeedTeardown;
		}

		public override void Update()
		{
			base.Update();
			log.Add(name + ".Update");
			// The decrement comes first, so a state built with 2 logs two updates and asks for
			// teardown in the second.
			if (--updatesLeft == 0) Status = StateStatus.NeedTeardown;
		}

		public override void Teardown()
		{
			base.Teardown();
			log.Add(name + ".Teardown");
		}
	}

	[Fact]
	public void AStateQueueRunsOnlyItsHeadAndAStateDoneInSetupGoesAtOnce()
	{
		var log = new System.Collections.Generic.List<string>();
		var queue = new StateQueue<State>();
		queue.Enqueue(new LoggingState("A", log, 2));
		queue.Enqueue(new LoggingState("B", log, 0));
		queue.Enqueue(new LoggingState("C", log, 1));

		// The first Update only sets A up; five more give A its two updates and teardown, B its
		// setup and teardown with no update, then C its setup, one update and teardown.
		queue.Update();
		Assert.Equal(new[] { "A.Setup Running" }, log);
		for (int i = 0; i < 5; i++) queue.Update();

		Assert.Equal(new[] {
			"A.Setup Running", "A.Update", "A.Update", "A.Teardown",
			"B.Setup Running", "B.Teardown",
			"C.Setup Running", "C.Update", "C.Teardown" }, log);
		Assert.True(queue.IsEmpty());
	}

	[Fact]
	public void TheQueuedStatesOfALocationSurviveASaveAndLoad()
	{
		// Uses the current player's Hall as it stands; no new game or scene is built.
		Location hall = P.Locations["Hall"];
		Entity ghost = hall.Entities["Ghost"];
		var channel = new FlowChannel(hall);
		channel.Enqueue(new CharacterDialogState(hall, "Baron", "Welcome", "Voice/Baron1.ogg"));
		channel.Enqueue(new CharacterAnimationState(hall, ghost, HOGFramework.model.scenario.reaction.CharacterAnimationType.DisappearFast));
		channel.Enqueue(new CharacterDisappearState(hall, ghost));
		channel.Enqueue(new DisableEntityOnExitState(hall, hall.Entities["Coin"]));
		channel.Enqueue(new GoToLocationState(hall, "Study", Color.white));
		channel.Enqueue(new AddObjectiveState(hall, "Vase", "Mend the vase"));
		channel.Enqueue(new CompleteObjectiveState(hall, "Door"));
		channel.Enqueue(new AddJournalEntryState(hall, "Ghost", true));
		channel.Enqueue(new AllowCloseUpClosingState(hall, false));
		channel.Enqueue(new LoadLevelState(hall, "FinalScreen"));

		// The loaded channel must save to the very same JSON text, and the ten queued states must
		// all count as LocationStates in one row.
		string saved = channel.SaveToJson().ToJson();
		var loaded = new FlowChannel(hall);
		loaded.LoadFromJson(LitJson.JsonMapper.ToObject(saved));

		Assert.Equal(saved, loaded.SaveToJson().ToJson());
		foreach (string value in new[] { "CharacterDialogState", "Baron", "Welcome", "Voice/Baron1.ogg", "Hall.Ghost", "DisappearFast",
			"CharacterDisappearState", "Hall.Coin", "Study", "White", "Mend the vase", "\"Door\"", "\"Ghost\"", "FinalScreen", "LoadLevelState" })
			Assert.Contains(value, saved);
		Assert.Equal(10, loaded.StatesInARow<LocationState>());
	}
}
