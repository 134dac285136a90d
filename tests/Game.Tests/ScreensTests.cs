/*
 * These tests open each screen the way a player does, by sending clicks and keys through
 * GameScene's helpers, and then run enough frames for the screens' reveal and hide transitions to
 * finish. After that they check the screens' static Instance fields, the player P and the files
 * the game writes. Application.SceneLoader is set to Program.BuildScene before any button that
 * loads a scene is clicked. A test's windows are closed with Escape so that no stale instance is
 * left for the next test, since the engine's state is global.
 */
using System.IO;
using System.Text.Json;
using HOGFramework;
using HOGFramework.model;
using HOGFramework.model.scenario.reaction;
using UnityEngine;
using Xunit;
using static GameScene;

// The screens, each opened as a player opens it: the main menu's buttons,
// Escape and the HUD's buttons in the game scene, a reaction; the screens no code calls are driven once.
public class ScreensTests
{
	// The main menu's scene, revealed; its buttons load their scenes as the host does.
	static void MainMenuScene()
	{
		// Resets what an earlier test left behind: the scene is cleared, one frame is stepped, and
		// the left button is released so that a press still held down is not read as a click on
		// the new menu.
		PlayerLoop.ClearScene();
		PlayerLoop.Step(FrameTime);
		Input.SetMouseButton(0, false);
		// This is set before the menu is built, so the scenes its buttons load go through
		// Program.BuildScene, which is the route the host uses.
		Application.SceneLoader = Program.BuildScene;
		Program.BuildScene("MainMenu");
		// Fifteen frames let the menu's reveal finish so its buttons take clicks.
		Frames(15);
	}

	// A new game at Intro without the tutorial (it keeps the first clicks for the Key), so the HUD takes clicks.
	static void NewGameWithoutTutorial()
	{
		NewGame();
		// The in-game menu's BtnMenu loads MainMenu, so scene loads need the same loader here.
		Application.SceneLoader = Program.BuildScene;
		P.Tutorial.Active = false;
		Frames(15);
	}

	/// <summary>
	/// A plain cast, so a path naming a widget of another type fails the test with an
	/// InvalidCastException.
	/// </summary>
	static T Get<T>(Window window, string path) where T : Widget { return (T)window[path]; }

	// Escape in the game, as the player pauses it; the menu is revealed.
	static void OpenIngameMenu()
	{
		Key(KeyCode.Escape);
		Frames(15);
	}

	// Escape closes the in-game menu and the options and credits over it.
	static void CloseWindows()
	{
		// A single Escape has to close the whole stack, including options or credits opened over
		// the menu. Thirty frames cover the hide of every window.
		Key(KeyCode.Escape);
		Frames(30);
		// The checks use == null rather than Assert.Null because a destroyed Unity object equals
		// null only through Unity's overloaded operator, while Assert.Null compares the reference.
		Assert.True(IngameMenu.Instance == null);
		Assert.True(IngameOptions.Instance == null);
		Assert.True(IngameCredits.Instance == null);
	}

	/// <summary>
	/// The player's name is passed through HOGFramework.Utils.EncodeTo64 and joined to the
	/// persistent data path. This is the folder the in-game menu's save writes "Profile" into.
	/// </summary>
	static string ProfileFolder { get { return Path.Combine(Application.persistentDataPath, HOGFramework.Utils.EncodeTo64(P.Name)); } }

	// Counts the quit messages: SurveyController cancels the first quit of the run and asks again.
	class QuitCounter : MonoBehaviour
	{
		/// <summary>
		/// The component counts OnApplicationQuit messages, so the test can tell a cancelled quit
		/// from one that went through.
		/// </summary>
		public int Count;
		public void OnApplicationQuit() { Count++; }
	}

	[Fact]
	public void TheMainMenuOpensTheOptionsAndQuitsThroughTheSurvey()
	{
		MainMenuScene();
		Click(MainMenu.Instance["MainMenu/BtnOptions"]);
		Frames(15);
		Assert.NotNull(IngameOptions.Instance);
		Click(IngameOptions.Instance["IngameOptions/Back/BtnCancel"]);
		Frames(15);
		Assert.True(IngameOptions.Instance == null);

		// The counter is added as a new GameObject so that it receives the quit messages, and one
		// frame passes before the click.
		var counter = new GameObject("QuitCounter").AddComponent<QuitCounter>();
		Frames(1);
		Click(MainMenu.Instance["MainMenu/BtnQuit"]);
		Frames(1);
		Assert.True(PlayerLoop.HasQuit);
		// A count of two with HasQuit set means the first quit was cancelled and asked again, and
		// the second one went through.
		Assert.Equal(2, counter.Count);
	}

	[Fact]
	public void EscapeOpensTheIngameMenuWhichResumesOpensOptionsAndSavesBackToTheMainMenu()
	{
		NewGameWithoutTutorial();
		P.GoToLocation("IntroRoad");
		Frames(15);
		// A 22-second clip keeps playing through all the frames below, so isPlaying shows the
		// pause rather than the end of the clip.
		AudioManager.AudioEntry dialogue = AudioManager.Instance.PlayDialogue("Music/music01_logo.ogg", 1, 0);	// a 22 s clip
		OpenIngameMenu();
		Assert.NotNull(IngameMenu.Instance);
		Assert.False(dialogue.AudioSource.isPlaying);	// paused with the game
		Click(IngameMenu.Instance["IngameMenu/Back/BtnResume"]);
		Frames(30);
		Assert.True(IngameMenu.Instance == null);
		Assert.True(dialogue.AudioSource.isPlaying);	// and on again

		OpenIngameMenu();
		Click(IngameMenu.Instance["IngameMenu/Back/BtnOptions"]);
		Frames(15);
		Assert.NotNull(IngameOptions.Instance);
		Click(IngameOptions.Instance["IngameOptions/Back/BtnCancel"]);
		Frames(15);
		Assert.True(IngameOptions.Instance == null);
		Assert.NotNull(IngameMenu.Instance);

		// The profile is deleted first, so the read below proves that BtnMenu wrote it.
		File.Delete(Path.Combine(ProfileFolder, "Profile"));
		Click(IngameMenu.Instance["IngameMenu/Back/BtnMenu"]);
		Frames(15);
		// The game scene is gone and the main menu is built in its place.
		Assert.True(GameController.Instance == null);
		Assert.NotNull(MainMenu.Instance);
		using (var profile = JsonDocument.Parse(File.ReadAllText(Path.Combine(ProfileFolder, "Profile"))))
			Assert.Equal("IntroRoad", profile.RootElement.GetProperty("CurrentLocation").GetString());
		// The first line of game.data holds the name of the player who just saved.
		Assert.Equal(P.Name, File.ReadAllLines(Path.Combine(Application.persistentDataPath, "game.data"))[0]);
		Assert.True(IngameMenu.Instance == null);	// gone with the game scene, unclosed (Unity's null)
		// The static field still holds the destroyed window, so it is cleared here to leave no
		// reference behind for later tests.
		IngameMenu.Instance = null;
	}

	[Fact]
	public void TheOptionsOkSavesTheVolumesAndCancelRestoresThem()
	{
		NewGameWithoutTutorial();
		// The chained assignment sets both player volumes to 0.5 and keeps that value as the
		// expected baseline.
		float music = P.MusicVolume = 0.5f, sound = P.SoundVolume = 0.5f;
		OpenIngameMenu();
		Click(IngameMenu.Instance["IngameMenu/Back/BtnOptions"]);
		Frames(15);
		Click(IngameOptions.Instance["IngameOptions/Back/Music/BtnRight"]);
		// BtnRight takes effect at once, before OK: 0.5 becomes 0.55, compared to 3 decimals.
		Assert.Equal(music + 0.05f, AudioManager.Instance.MusicVolume, 3);	// live
		Click(IngameOptions.Instance["IngameOptions/Back/BtnCancel"]);
		Frames(15);
		// Cancel puts both the live volume and the player's setting back to 0.5.
		Assert.Equal(music, AudioManager.Instance.MusicVolume, 3);
		Assert.Equal(music, P.MusicVolume, 3);

		Click(IngameMenu.Instance["IngameMenu/Back/BtnOptions"]);
		Frames(15);
		Click(IngameOptions.Instance["IngameOptions/Back/Sound/BtnLeft"]);
		Click(IngameOptions.Instance["IngameOptions/Back/Sound/BtnLeft"]);
		// The pointer is placed over the bar's centre so that the scroll below lands on the bar.
		Move(IngameOptions.Instance["IngameOptions/Back/Sound/Volume"].WorldBoundsStatic.Center);
		Input.SetMouseScroll(-0.1f);	// the wheel over the bar moves it too
		Frames();
		Click(IngameOptions.Instance["IngameOptions/Back/BtnOk"]);
		Frames(15);
		Assert.True(IngameOptions.Instance == null);
		// The two clicks and the wheel together take the sound volume from 0.5 down to 0.35.
		Assert.Equal(sound - 0.15f, AudioManager.Instance.SoundVolume, 3);

		// The profiles are reloaded from disk, so these checks see what OK saved and not the
		// values in memory.
		Player.LoadProfiles();
		Assert.Equal(sound - 0.15f, Player.Players[P.Name].SoundVolume, 3);
		// Music stays at 0.5 because its change was cancelled earlier.
		Assert.Equal(music, Player.Players[P.Name].MusicVolume, 3);
		CloseWindows();
	}

	[Fact]
	public void TheCreditsOpenFromTheOptionsAndClose()
	{
		NewGameWithoutTutorial();
		OpenIngameMenu();
		Click(IngameMenu.Instance["IngameMenu/Back/BtnOptions"]);
		Frames(15);
		Click(IngameOptions.Instance["IngameOptions/Back/BtnCredits"]);
		Frames(15);
		Assert.NotNull(IngameCredits.Instance);
		Click(IngameCredits.Instance["IngameCredits/Back/BtnDone"]);
		Frames(30);
		Assert.True(IngameCredits.Instance == null);
		// Done returns to the options, which stay open under the credits.
		Assert.NotNull(IngameOptions.Instance);
		CloseWindows();
	}

	[Fact]
	public void FullScreenOffInTheOptionsGivesTheWindowSizeAndOnGivesTheDesktopBack()
	{
		NewGameWithoutTutorial();
		// The player setting and the engine both start in full screen, so the toggle below turns
		// it off.
		P.FullScreen = true;
		Screen.fullScreen = true;
		Frames(15);
		OpenIngameMenu();
		Click(IngameMenu.Instance["IngameMenu/Back/BtnOptions"]);
		Frames(15);
		Click(IngameOptions.Instance["IngameOptions/Back/ChScreen"]);
		Click(IngameOptions.Instance["IngameOptions/Back/BtnOk"]);
		Frames(15);
		// no desktop window (the User32 stand-in): 0.67 of 1920x1080, the closest 1280:768-wide size
		Assert.Equal(1285, Screen.width);
		Assert.Equal(723, Screen.height);
		Assert.False(P.FullScreen);

		// Full screen is switched back on from outside the options. The game takes the desktop
		// size again, and P.FullScreen follows the engine's state.
		Screen.fullScreen = true;
		Frames(15);
		Assert.Equal(1920, Screen.width);
		Assert.Equal(1080, Screen.height);
		Assert.True(P.FullScreen);
		CloseWindows();
	}

	static Journal OpenJournalFromTheHUD()
	{
		// The HUD shows only one of its two book widgets, so the click goes to whichever one is
		// active.
		Click(GC.hud.JournalBookOpened.Active ? GC.hud.JournalBookOpened : GC.hud.JournalBookClosed);
		Frames(15);
		Assert.NotNull(Journal.Instance);
		return Journal.Instance;
	}

	[Fact]
	public void TheJournalTurnsItsPagesAndStrikesACompletedObjective()
	{
		NewGameWithoutTutorial();
		// Three entries at one per page make three pages. pageIndex counts pages, so the last
		// spread starts at index 2 and the first at index 0.
		foreach (string entry in new[] { "Door", "SawTheBeast", "Entry02" }) P.AddJournalEntry(entry);
		P.AddNewObjective("Door", "Open the door");
		P.AddNewObjective("Well", "Look into the well");
		// One objective is completed and one is left open, so both Completed marks can be checked
		// below.
		P.CompleteObjective("Door");
		Frames(60);

		Journal journal = OpenJournalFromTheHUD();
		// one entry a page: the newest spread shows Entry02 alone
		Assert.Equal(2, journal.pageIndex);
		Assert.Equal("Page01", FindEntryPage(journal, "Entry02"));
		// BtnRight is hidden on the last spread.
		Assert.False(journal["Journal/BtnRight"].Active);
		Click(journal["Journal/BtnLeft"]);
		// One click back goes a whole spread, from page 2 to page 0.
		Assert.Equal(0, journal.pageIndex);
		Assert.Equal("Page01", FindEntryPage(journal, "Door"));
		Assert.Equal("Page02", FindEntryPage(journal, "SawTheBeast"));
		Click(journal["Journal/BtnRight"]);
		Assert.Equal("Page01", FindEntryPage(journal, "Entry02"));

		Click(journal["Journal/BtnObjectives"]);
		Assert.True(journal["Journal/Objectives"].Active);
		Assert.Equal("Open the door", Get<Label>(journal, "Journal/Objectives/Task01/Label").Text);
		Assert.True(journal["Journal/Objectives/Task01/Completed"].Active);
		Assert.Equal("Look into the well", Get<Label>(journal, "Journal/Objectives/Task02/Label").Text);
		Assert.False(journal["Journal/Objectives/Task02/Completed"].Active);
		// Showing the objectives tab marks the completed objective as watched.
		Assert.Equal(PlayerObjective.ObjectiveState.CompletedWatched, P.Objectives[0].State);

		Click(journal["Journal/BtnClose"]);
		Frames(30);
		Assert.True(Journal.Instance == null);
	}

	// The page (Page01/Page02) an entry is shown on, else null.
	static string FindEntryPage(Journal journal, string entry)
	{
		// transform.Find is checked first, so a page without the entry is skipped before the
		// widget indexer is used. activeInHierarchy also requires every parent of the entry to be
		// active.
		foreach (string page in new[] { "Page01", "Page02" })
			if (journal.transform.Find("Journal/Journal/" + page + "/" + entry) != null && journal["Journal/Journal/" + page + "/" + entry].gameObject.activeInHierarchy)
				return page;
		return null;
	}

	[Fact]
	public void AClickOnAVisitedPointOfTheMapTravels()
	{
		NewGameWithoutTutorial();
		P.GoToLocation("IntroRoad");
		Frames(30);
		Click(GC.hud.MapButton);
		Frames(15);
		Assert.NotNull(Map.Instance);
		Click(Map.Instance["Map/Points/01/Hall"]);	// not visited: nothing
		Assert.NotNull(Map.Instance);
		// Intro is visited because the new game starts there, so this click travels and closes the
		// map.
		Click(Map.Instance["Map/Points/01/Intro"]);
		Frames(5);
		Assert.True(Map.Instance == null);
		Assert.Equal("Intro", P.CurrentLocation.ID);
	}

	[Fact]
	public void AVisitedCastleRoomIsReachedFromTheMapInTheLanesChapter()
	{
		NewGameWithoutTutorial();
		P.GoToLocation("CastleLaneIntro");
		// Waits at most 600 frames for the lane's intro to hand over to CastleLane.
		for (int i = 0; i < 30 * 20 && P.CurrentLocation.ID != "CastleLane"; i++) Frames(1);
		GoTo("CastleMainHall");
		Frames(30);
		Map.Show(GC.transform);	// as the HUD's map button opens it
		Frames(15);
		// Every map point that has an Image must name a location the player has visited. The
		// point's name is the assertion message, so a failure names the point.
		foreach (Transform group in Map.Instance["Map/Points"].transform)
			foreach (Transform point in group)
				if (point.GetComponent<Image>() != null) Assert.True(P.Locations.ContainsKey(point.name), point.name);
		Click(Map.Instance["Map/Points/03/CastleLane"]);
		Frames(5);
		Assert.Equal("CastleLane", P.CurrentLocation.ID);
	}

	[Fact]
	public void PickingUpAnElementShowsTheTalisman()
	{
		NewGameWithoutTutorial();
		GoTo("TownSquare");
		Click("TownSquare.Wolfsbane");
		Frames(20);
		Click(100, 100);	// its announcer
		Frames(20);
		Assert.NotNull(TalismanPopup.Instance);
		// Picking up the element enables its button on the talisman.
		Assert.True((TalismanPopup.Instance["TalismanPopup/Back/Wolfsbane"] as Button).Enabled);
		Assert.Equal("My Talisman of Protection is not quite complete.", HintText());
	}

	[Fact]
	public void TheTalismanShowsItsElementsAndCompletesWithAllFour()
	{
		NewGameWithoutTutorial();
		// The reaction is invoked directly, as a scenario would invoke it.
		ScenarioVC.Instance.InvokeReaction(new ShowTalisman());
		Frames(15);
		Assert.NotNull(TalismanPopup.Instance);
		Assert.Equal("My Talisman of Protection is not quite complete.", HintText());
		// An element not yet owned has its button disabled.
		Assert.False((TalismanPopup.Instance["TalismanPopup/Back/Wolfsbane"] as Button).Enabled);
		Key(KeyCode.Escape);
		Frames(30);
		Assert.True(TalismanPopup.Instance == null);
		// Escape closes only the popup and does not open the in-game menu behind it.
		Assert.True(IngameMenu.Instance == null);

		// Each of the four elements is put into the inventory with a pickup count of 1.
		foreach (string id in new[] { "TownSquare.Wolfsbane", "ForestHuntersCamp.RopeOfWolfFur", "CastleTreasureRoom.SilverIngot", "ScaryForestSkullMountain.EaglesFeather" }) {
			var element = Entity(id);
			element.PickupCount = 1;
			P.Inventory.Add(element);
		}
		ScenarioVC.Instance.InvokeReaction(new ShowTalisman());
		Frames(15);
		Assert.True((TalismanPopup.Instance["TalismanPopup/Back/Wolfsbane"] as Button).Enabled);
		// Completing the talisman consumes the elements, which empties the inventory, and turns on
		// fire resistance.
		Assert.True(P.FireResistanceActive);
		Assert.StartsWith("My Talisman of Protection is now complete.", HintText());
		Assert.Equal(0, P.Inventory.Entities.Count);
		Click(TalismanPopup.Instance["TalismanPopup/BtnClose"]);
		Frames(30);
		Assert.True(TalismanPopup.Instance == null);
	}

	[Fact]
	public void TheMessageBoxesAndTheInformationBoxAnswerTheirButtons()
	{
		NewGameWithoutTutorial();
		MessageBox.MessageResult answer = MessageBox.MessageResult.None;
		// The callback stores the answer. BtnB reports Button2.
		MessageBox box = MessageBox.Show("Really?", "Yes", "No", (sender, result) => answer = result);
		Frames(15);
		Assert.Equal("Really?", Get<Label>(box, "MessageBox/Back/Text").Text);
		Click(box["MessageBox/Back/BtnB"]);
		Assert.Equal(MessageBox.MessageResult.Button2, answer);
		Frames(30);
		Assert.True(box == null);

		MessageBoxEx.MessageResult answerEx = MessageBoxEx.MessageResult.None;
		// The extended box takes its parent and cursor container explicitly. BtnA reports Button1.
		MessageBoxEx boxEx = MessageBoxEx.Show(GC.transform, GC.CursorContainer, "Sure?", "Yes", "No", (sender, result) => answerEx = result);
		Frames(15);
		Click(boxEx["MessageBox/Back/BtnA"]);
		Assert.Equal(MessageBoxEx.MessageResult.Button1, answerEx);
		Frames(30);
		Assert.True(boxEx == null);

		InformationBox info = InformationBox.Show(CameraController.Instance.transform, "Saved.");	// it takes its parent's cursor
		Frames(15);
		Assert.Equal("Saved.", Get<Label>(info, "InformationBox/Back/Label1").Text);
		Click(info["InformationBox/Back/BtnOk"]);
		// Result is read right after the click, while the box is still hiding.
		Assert.Equal(InformationBox.InformationResult.Ok, info.Result);
		Frames(30);
		Assert.True(info == null);
	}

	[Fact]
	public void TheAddItemScreenFiltersAndGivesTheChosenItem()
	{
		NewGameWithoutTutorial();
		AddItemToInventoryScreen.Show(GC.transform);
		Frames(15);
		var screen = AddItemToInventoryScreen.Instance;
		// The filter text is set directly, and one frame lets the list refilter.
		Get<EditBox>(screen, "AddInventoryItemScreen/Window/Filter/EditBox").Text = "coin";
		Frames(1);
		var coin = Entity("Hall.Coin");
		// Items are labelled with their location's caption and their own caption, joined by a dot.
		// "coin" matches only Hall's coin, so Item02 is hidden.
		Assert.Equal(coin.Location.Caption + "." + coin.Caption, Get<Label>(screen, "AddInventoryItemScreen/Window/Item01/Label").Text);
		Assert.False(screen["AddInventoryItemScreen/Window/Item02"].Active);
		Click(screen["AddInventoryItemScreen/Window/Item01"]);
		// The chosen item's label turns green until OK is clicked.
		Assert.Equal(Color.green, Get<Label>(screen, "AddInventoryItemScreen/Window/Item01/Label").color);
		Click(screen["AddInventoryItemScreen/Window/BtnOk"]);
		Frames(15);
		Assert.True(AddItemToInventoryScreen.Instance == null);
		Assert.Contains(coin, P.Inventory.Entities);
		// OK puts the coin into the inventory with a pickup count of 1.
		Assert.Equal(1, coin.PickupCount);
	}
}
