using System.Linq;
using HOGFramework.model;
using HOGFramework.model.entity;
using HOGFramework.model.entity.inputbehaviour;
using HOGFramework.model.scenario.reaction;
using UnityEngine;
using Xunit;
using static GameScene;

// The castle's first puzzles on the shipped data: the main hall (reached from IntroRoad) leads to the
// library, music room, Pelois' room, throne room, treasure room and the gallery (CastleMainHallTop);
// each room holds a close-up puzzle, and the parts a puzzle waits for are an inventory item of its room,
// used on the puzzle's slot. Points are in the world (= location pixels, y up).
public class CastlePuzzlesTests
{
	static bool Animating(string locationId, string animationId)
	{
		return P.Locations[locationId].ActiveAnimations.animations.ContainsKey(animationId);
	}

	static bool PuzzleUIShown()
	{
		var vc = GC.GetTopmostLocationVC() as PuzzleVC;
		return vc != null && vc.PuzzleUIEnabled;
	}

	static bool Shown(string entityId)
	{
		return Entity(entityId).LocationAppearence.Enabled;
	}

	// The pictures of the gallery puzzle shown: "A" or "B" for each of the six.
	static string PictureSides()
	{
		// One letter per enabled side, so a settled wall reads as six letters. A picture showing
		// both sides or neither changes the length and fails the comparison. For example, pictures
		// 1 and 6 on B and the rest on A give "BAAAAB".
		return string.Concat(Enumerable.Range(1, 6).Select(i =>
			(Shown(string.Format("CastleMainHallTopPuzzle.PicA{0:00}", i)) ? "A" : "") + (Shown(string.Format("CastleMainHallTopPuzzle.PicB{0:00}", i)) ? "B" : "")));
	}

	// Presses the mouse at the centre of an entity's bounds, keeps it down for some frames, and lets it go
	// (not GameScene.Click(entityId), which clicks where the game finds the entity and runs 5 frames after).
	static void ClickCenter(string entityId, int held = 1)
	{
		Press(Entity(entityId).LocationAppearence.Bounds.Center);	// down for one frame
		// Counting the press frame, the button stays down for `held` frames. With held = 3 two
		// more frames run before the release; with held = 1 none do.
		Frames(held - 1);
		Release();
	}

	// In the room: picks up the puzzle's parts (an inventory item), opens the close-up and uses the
	// item on the slot at (x, y), which places the parts.
	static void PlaceParts(string room, string item, string opener, string puzzle, float x, float y)
	{
		GoTo(room);
		Frames(3);
		ClickCenter(room + "." + item);
		Frames(20);
		Click(100, 100);	// the announcer
		Frames(20);
		ClickCenter(room + "." + opener);
		Frames(5);
		// The slot's (x, y) only means something inside the close-up, so the test stops here if
		// the opener led elsewhere.
		Assert.Equal(puzzle, P.CurrentCloseUpLocation.ID);
		// With y up, (300, 15) is at the bottom edge over the HUD. The pointer rests there 30
		// frames before the inventory cell is clicked.
		Move(300, 15);
		Frames(30);
		Click(GC.hud.GetWidgetByPath("InvArea/Inv/Obj02"));	// Obj01 is the tutorial's Key
		Assert.Equal(Entity(room + "." + item), P.Cursor);
		Click(x, y);
		Frames(5);
		// An empty cursor and the item gone from the inventory show it was used up on the slot,
		// not handed back.
		Assert.Null(P.Cursor);
		Assert.DoesNotContain(Entity(room + "." + item), P.Inventory.Entities);
	}

	[Fact]
	public void TheCastleIsReachedFromTheRoadAndItsExitsLeadToItsRooms()
	{
		NewGame();
		PickUpKey();
		GoTo("IntroRoad");
		Frames(3);

		Click(90, 135);	// ToCastleMainHall, above the HUD
		Frames(5);
		Assert.Equal("CastleMainHall", P.CurrentLocation.ID);
		foreach (var exit in new[] { "ToLibrary", "ToMusicRoom", "ToPeloisRoom", "ToThroneRoom", "ToTreasureRoom", "ToMainHallTop" })
		{
			ClickCenter("CastleMainHall." + exit);
			Frames(5);
			// Cutting "To" from the exit name gives the room: "ToLibrary" leads to
			// "CastleLibrary", and "ToMainHallTop" to "CastleMainHallTop".
			Assert.Equal("Castle" + exit.Substring(2), P.CurrentLocation.ID);
			// Every room's way back is named ToMainHall, so the loop also checks that each room
			// returns to the hall.
			ClickCenter(P.CurrentLocation.ID + ".ToMainHall");
			Frames(5);
			Assert.Equal("CastleMainHall", P.CurrentLocation.ID);
		}
	}

	[Fact]
	public void TheBooksSwappedIntoOrderFinishTheBookshelfAndOpenThePassage()
	{
		NewGame();
		PickUpKey();
		PlaceParts("CastleLibrary", "Books", "Bookshelf", "CastleLibraryBookshelfPuzzle", 495, 340);
		Assert.Equal("1", Meta("CastleLibraryBookshelfPuzzle", "PuzzleEnabled"));
		Assert.False(Entity("CastleLibraryBookshelfPuzzle.BooksArea").LocationAppearence.Enabled);
		Assert.True(PuzzleUIShown());

		ClickCenter("CastleLibraryBookshelfPuzzle.BookRiches");	// a wrong swap: Riches and War
		ClickCenter("CastleLibraryBookshelfPuzzle.BookWar");
		// No frames run between the two clicks, so the swap moves the book at once.
		Assert.Equal(571, Entity("CastleLibraryBookshelfPuzzle.BookRiches").LocationAppearence.Bounds.Min.x);
		// An unsolved shelf leaves the key unset rather than "0".
		Assert.Null(Meta("CastleLibraryBookshelfPuzzle", "PuzzleFinished"));
		// Swapping the same pair again restores the starting order, so the single swap below is
		// what finishes the shelf.
		ClickCenter("CastleLibraryBookshelfPuzzle.BookWar");	// back
		ClickCenter("CastleLibraryBookshelfPuzzle.BookRiches");

		ClickCenter("CastleLibraryBookshelfPuzzle.BookLove");
		// The first click of a pair only selects. The reward plays on the swap that completes the
		// order.
		Assert.False(Playing("REWARD_ITEM_CONGRATULATIONS_POPUP_2"));
		ClickCenter("CastleLibraryBookshelfPuzzle.BookPoor");

		Assert.Equal("1", Meta("CastleLibraryBookshelfPuzzle", "PuzzleFinished"));
		Assert.True(Playing("REWARD_ITEM_CONGRATULATIONS_POPUP_2"));
		// The shelf is finished within the click itself; the close-up closes only after these
		// frames.
		Frames(5);
		Assert.Null(P.CurrentCloseUpLocation);
		Assert.False(PuzzleUIShown());
		Assert.True(Entity("CastleLibrary.Passage").LocationAppearence.Enabled);
	}

	[Fact]
	public void ThePicturesTurnedToTheShipsEndTheGame()
	{
		NewGame();
		PickUpKey();
		// Set before solving, because the solved gallery ends the game and the last checks expect
		// the final screen with the GameController gone.
		Application.SceneLoader = Program.BuildScene;
		GoTo("CastleMainHallTop");
		Frames(3);
		ClickCenter("CastleMainHallTop.Pictures");
		Frames(5);
		Assert.Equal("CastleMainHallTopPuzzle", P.CurrentCloseUpLocation.ID);
		Assert.True(PuzzleUIShown());
		Assert.Equal("BAAAAB", PictureSides());

		ClickCenter("CastleMainHallTopPuzzle.Btn02");	// pictures 2 and 4
		Assert.True(Playing("Rotate"));
		Assert.True(Animating("CastleMainHallTopPuzzle", "Pic02AB"));
		Assert.True(Animating("CastleMainHallTopPuzzle", "Pic04AB"));
		// Btn04 turns pictures 3 and 5. Pressed while 2 and 4 are still turning, it starts
		// nothing, so Pic03AB stays idle.
		ClickCenter("CastleMainHallTopPuzzle.Btn04");	// still turning: ignored
		Assert.False(Animating("CastleMainHallTopPuzzle", "Pic03AB"));
		Assert.Equal("BAAAAB", PictureSides());	// the turn shows the other side half-way
		Frames(35);
		Assert.Null(Meta("CastleMainHallTopPuzzle", "PuzzleFinished"));
		Assert.False(Animating("CastleMainHallTopPuzzle", "Pic02AB"));
		// Btn02 turned pictures 2 and 4 from A to B, so "BAAAAB" became "BBABAB".
		Assert.Equal("BBABAB", PictureSides());

		ClickCenter("CastleMainHallTopPuzzle.Btn04");	// pictures 3 and 5
		Assert.True(Animating("CastleMainHallTopPuzzle", "Pic05AB"));
		Frames(35);

		Assert.Equal("1", Meta("CastleMainHallTopPuzzle", "PuzzleFinished"));
		Assert.Equal("BBBBBB", PictureSides());	// all six show the ships
		// The final screen follows two frames after the last turn.
		Frames(2);
		Assert.True(OnFinalScreen());
		Assert.True(GameController.Instance == null);
	}

	[Fact]
	public void TheCrankedOrganPlaysFACEAndGivesTheEmerald()
	{
		NewGame();
		PickUpKey();
		PlaceParts("CastleMusicRoom", "OrganParts", "Organ", "CastleMusicRoomPuzzle", 500, 370);
		Frames(2);
		Assert.True(PuzzleUIShown());
		// The way back is not clickable while the organ puzzle runs.
		Assert.False(Entity("CastleMusicRoomPuzzle.ToMusicRoom").LocationAppearence.Performance.Enabled);

		// The key is held three frames so a note would have time to start; without the crank none
		// does.
		ClickCenter("CastleMusicRoomPuzzle.Btn01", 3);	// not cranked: the keys are mute
		Assert.False(Playing("F1"));

		ClickCenter("CastleMusicRoomPuzzle.Crank");
		Frames(2);
		Assert.False(Entity("CastleMusicRoomPuzzle.Crank").LocationAppearence.Enabled);
		Assert.True(Entity("CastleMusicRoomPuzzle.CrankRotating").LocationAppearence.Enabled);
		Assert.True(Playing("CrankLoop"));

		// G F A C (not yet), then E: the last four notes are F A C E; a held key glows and sounds
		string[] keys = { "Btn02", "Btn01", "Btn03", "Btn05", "Btn07" }, notes = { "G1", "F1", "A1", "C2", "E2" };
		for (int i = 0; i < keys.Length; i++)
		{
			// The Emerald animation must not start before the fifth key.
			Assert.False(Animating("CastleMusicRoomPuzzle", "Emerald"));
			Vector2 center = Entity("CastleMusicRoomPuzzle." + keys[i]).LocationAppearence.Bounds.Center;
			Move(center.x, center.y);
			// The button is set directly rather than through ClickCenter, so the key stays down
			// while its glow and note are checked.
			Input.SetMouseButton(0, true);
			Frames(2);
			Assert.True(Playing(notes[i]));
			// The last key (E2) is still down here and is released after the loop.
			if (i == keys.Length - 1)
				break;	// solved: the glow goes
			Assert.True(Entity("CastleMusicRoomPuzzle." + keys[i] + "Glow").LocationAppearence.Enabled);
			Input.SetMouseButton(0, false);
			Frames(2);
			Assert.False(Entity("CastleMusicRoomPuzzle." + keys[i] + "Glow").LocationAppearence.Enabled);
		}
		Input.SetMouseButton(0, false);
		Frames(1);

		Assert.True(Animating("CastleMusicRoomPuzzle", "Emerald"));
		Assert.False(PuzzleUIShown());
		Entity emerald = Entity("CastleMusicRoomPuzzle.Emerald");
		Assert.False(emerald.LocationAppearence.Enabled);	// it comes at the animation's end
		Frames(45);	// the crank runs down
		Assert.False(Animating("CastleMusicRoomPuzzle", "Emerald"));
		Assert.False(Playing("CrankLoop"));
		Assert.True(emerald.LocationAppearence.Enabled);
		Assert.True(emerald.LocationAppearence.Performance.Enabled);
		Assert.Equal(PickUpMode.ToInventory, emerald.LocationAppearence.Performance.FindInputBehaviours<PickableInputBehaviour>().Single().PickUpMode);

		// a click takes it: it leaves the close-up for the inventory
		ClickCenter("CastleMusicRoomPuzzle.Emerald");
		Frames(20);
		Click(100, 100);	// the announcer
		Frames(20);
		Assert.Contains(emerald, P.Inventory.Entities);
		Assert.False(P.Locations["CastleMusicRoomPuzzle"].EntitiesInLocation.Contains(emerald));
	}

	// Lets the clock's hands turn for a second in one frame (they turn by the frame time).
	static void WaitForTheHands()
	{
		PlayerLoop.Step(1f);
	}

	// Clicks a moon until the clock takes it (it refuses clicks while its hands move).
	static void ClickMoon(int n)
	{
		Entity glow = Entity("CastlePeloisRoomPuzzle.Moon" + n + "Glow");
		// At most 50 tries, so a clock that never takes the moon fails the assert below instead of
		// looping on.
		for (int i = 0; i < 50 && !glow.LocationAppearence.Enabled; i++)
		{
			ClickCenter("CastlePeloisRoomPuzzle.Moon" + n);
			WaitForTheHands();
		}
		Assert.Equal("Game/CastlePeloisRoomPuzzle/GlowYellow.ani", glow.LocationAppearence.GraphicsURL);
	}

	[Fact]
	public void TheMoonsInOppositePairsStopTheClockAndOpenIt()
	{
		NewGame();
		PickUpKey();
		PlaceParts("CastlePeloisRoom", "Moons", "Clock", "CastlePeloisRoomPuzzle", 508, 421);
		Frames(2);
		Assert.True(PuzzleUIShown());
		Assert.False(Entity("CastlePeloisRoomPuzzle.ToPeloisRoom").LocationAppearence.Enabled);
		float angle = Entity("CastlePeloisRoomPuzzle.BigCircle").LocationAppearence.Rotation;
		// The hands turn on their own, and ten frames change the big circle's angle.
		Frames(10);
		Assert.NotEqual(angle, Entity("CastlePeloisRoomPuzzle.BigCircle").LocationAppearence.Rotation);

		// a wrong first moon (a side one) lights red while pressed and clears on release
		Entity glow1 = Entity("CastlePeloisRoomPuzzle.Moon1Glow");
		Press(Entity("CastlePeloisRoomPuzzle.Moon1").LocationAppearence.Bounds.Center);
		// No frames run between the press and these checks, so the red glow is seen while the
		// button is down.
		Assert.True(glow1.LocationAppearence.Enabled);
		Assert.Equal("Game/CastlePeloisRoomPuzzle/GlowRed.ani", glow1.LocationAppearence.GraphicsURL);
		Release();
		Assert.False(glow1.LocationAppearence.Enabled);

		// a right moon, then a wrong one once the hands have stopped: the sequence clears, and the clock takes moons again
		ClickMoon(0);
		// Moon0 stays lit until the wrong moon is taken, and clicks are refused while the hands
		// move. The click is repeated until the glow clears, at most 50 times.
		for (int i = 0; i < 50 && Shown("CastlePeloisRoomPuzzle.Moon0Glow"); i++)
		{
			ClickCenter("CastlePeloisRoomPuzzle.Moon1");
			WaitForTheHands();
		}
		Assert.False(Shown("CastlePeloisRoomPuzzle.Moon0Glow"));

		// Each pair is four apart on eight moons, so the moons are opposite: 0-4, 2-6, 1-5, 3-7.
		int[] moons = { 0, 4, 2, 6, 1, 5, 3, 7 };
		for (int i = 0; i < moons.Length; i++)
		{
			ClickMoon(moons[i]);
			// A moon's glow turns from yellow to blue once the next moon is taken.
			if (i > 0)
				Assert.Equal("Game/CastlePeloisRoomPuzzle/GlowBlue.ani", Entity("CastlePeloisRoomPuzzle.Moon" + moons[i - 1] + "Glow").LocationAppearence.GraphicsURL);
		}
		Assert.False(Animating("CastlePeloisRoomPuzzle", "Open"));
		// The clock gets up to 30 one-second steps to start opening.
		for (int i = 0; i < 30 && !Animating("CastlePeloisRoomPuzzle", "Open"); i++) WaitForTheHands();

		Assert.True(Animating("CastlePeloisRoomPuzzle", "Open"));
		Assert.False(Shown("CastlePeloisRoomPuzzle.ClockOpen"));
		// 90 - 45 * 7 = -225, which is 135 within 0..360. C#'s % keeps the sign of a negative
		// angle, so 360 is added before the second %. The last argument compares to one decimal
		// place.
		Assert.Equal(135f, (Entity("CastlePeloisRoomPuzzle.SmallCircle").LocationAppearence.Rotation % 360f + 360f) % 360f, 1);	// 90 - 45 * 7
		Assert.All(Enumerable.Range(0, 8), n => Assert.False(Entity("CastlePeloisRoomPuzzle.Moon" + n + "Glow").LocationAppearence.Enabled));
		Frames(1);
		Assert.False(PuzzleUIShown());
		Frames(31);	// the clock opens
		Assert.False(Animating("CastlePeloisRoomPuzzle", "Open"));
		Assert.True(Shown("CastlePeloisRoomPuzzle.ClockOpen"));
	}

	// The centre of a cell of the throne room's wall grid (7 × 7 cells of 57 × 42 from Wall.Min + (27, 0)).
	static void ClickCell(int x, int y)
	{
		// The wall's Min is at (300, 200), and 28 and 21 are about half a cell, giving its centre.
		// For example, ClickCell(1, 6) clicks (300 + 27 + 57 + 28, 200 + 252 + 21) = (412, 473).
		Click(300 + 27 + x * 57 + 28, 200 + y * 42 + 21);
	}

	[Fact]
	public void TheFiveRightCellsOfTheThroneWallOpenItOnce()
	{
		NewGame();
		PickUpKey();
		PlaceParts("CastleThroneRoom", "ThroneParts", "Throne", "CastleThroneRoomPuzzle", 260, 190);
		Assert.True(Animating("CastleThroneRoomPuzzle", "Frame"));	// the frame lifts
		Assert.True(Shown("CastleThroneRoomPuzzle.FrameLiftArea"));
		ClickCell(1, 6);	// a right cell, but the frame is still down: no count
		Assert.False(Shown("CastleThroneRoomPuzzle.Cell01"));
		// The frame lifts within these 40 frames; only after that does a cell count.
		Frames(40);
		Assert.False(Animating("CastleThroneRoomPuzzle", "Frame"));
		Assert.False(Shown("CastleThroneRoomPuzzle.FrameLiftArea"));
		Assert.False(Entity("CastleThroneRoomPuzzle.FrameLiftArea").LocationAppearence.Performance.Enabled);
		Assert.Equal("1", Meta("CastleThroneRoomPuzzle", "PuzzleEnabled"));
		Assert.Equal("2", Meta("CastleThroneRoomPuzzle", "StartPuzzle"));
		Assert.True(PuzzleUIShown());
		Assert.False(Entity("CastleThroneRoomPuzzle.ToThroneRoom").LocationAppearence.Enabled);
		Entity cell1 = Entity("CastleThroneRoomPuzzle.Cell01");
		Assert.False(cell1.LocationAppearence.Enabled);

		// Marks are taken in click order, so the first click, wrong or right, shows Cell01.
		ClickCell(0, 0);	// wrong: marked, then cleared after 2 s
		Assert.True(cell1.LocationAppearence.Enabled);
		Assert.Equal("Game/CastleThroneRoomPuzzle/CellSelectionWrong.ani", cell1.LocationAppearence.GraphicsURL);
		Assert.Equal(new Vector2(322, 195), cell1.LocationAppearence.Bounds.Min);
		// These 65 frames cover the 2 s.
		Frames(65);
		Assert.False(cell1.LocationAppearence.Enabled);

		int[][] cells = { new[] { 1, 6 }, new[] { 2, 2 }, new[] { 4, 5 }, new[] { 3, 1 }, new[] { 2, 0 } };
		for (int i = 0; i < cells.Length; i++)
		{
			ClickCell(cells[i][0], cells[i][1]);
			// The i-th right cell shows mark Cell0(i + 1). The single-digit form holds for the
			// five marks here.
			Entity cell = Entity("CastleThroneRoomPuzzle.Cell0" + (i + 1));
			Assert.True(cell.LocationAppearence.Enabled);
			Assert.Equal("Game/CastleThroneRoomPuzzle/CellSelection.ani", cell.LocationAppearence.GraphicsURL);
		}
		Assert.Equal("1", Meta("CastleThroneRoomPuzzle", "PuzzleEnabled"));
		// Up to 90 frames for the key to leave "1"; it becomes "2" once the wall is solved.
		for (int i = 0; i < 90 && Meta("CastleThroneRoomPuzzle", "PuzzleEnabled") == "1"; i++) Frames(1);

		Assert.Equal("2", Meta("CastleThroneRoomPuzzle", "PuzzleEnabled"));
		Assert.True(Playing("REWARD_ITEM_CONGRATULATIONS_POPUP_2"));
		Assert.False(cell1.LocationAppearence.Enabled);
		Assert.False(PuzzleUIShown());
		Frames(2);
		Assert.True(Animating("CastleThroneRoomPuzzle", "Wall"));
		Assert.True(Shown("CastleThroneRoomPuzzle.Wall"));
		Frames(31);	// the wall opens
		Assert.False(Animating("CastleThroneRoomPuzzle", "Wall"));
		Assert.False(Shown("CastleThroneRoomPuzzle.Wall"));

		// solved: it does not arm again, and a click on the wall is no sixth cell
		ClickCell(0, 0);
		Frames(5);
		Assert.Equal("2", Meta("CastleThroneRoomPuzzle", "PuzzleEnabled"));
		Assert.False(cell1.LocationAppearence.Enabled);
		Assert.False(PuzzleUIShown());
	}

	[Fact]
	public void TheGemsSwappedAcrossOpenTheChest()
	{
		NewGame();
		PickUpKey();
		GoTo("CastleTreasureRoom");
		Frames(3);
		ClickCenter("CastleTreasureRoom.Chest");
		Frames(5);
		Assert.Equal("CastleTreasureRoomChestPopUp", P.CurrentCloseUpLocation.ID);
		Assert.True(PuzzleUIShown());
		string red = "Game/CastleTreasureRoomChestPopUp/GemRed.png", blue = "Game/CastleTreasureRoomChestPopUp/GemBlue.png";
		// Cell01 to Cell07 run left to right, and the gap has an empty graphics URL.
		System.Func<string[]> gems = () => Enumerable.Range(1, 7)
			.Select(i => Entity(string.Format("CastleTreasureRoomChestPopUp.Cell{0:00}", i)).LocationAppearence.GraphicsURL).ToArray();
		Assert.Equal(new[] { red, red, red, "", blue, blue, blue }, gems());

		ClickCenter("CastleTreasureRoomChestPopUp.Cell01");	// too far from the gap
		ClickCenter("CastleTreasureRoomChestPopUp.Cell03");	// red moves right
		ClickCenter("CastleTreasureRoomChestPopUp.Cell04");	// not back to the left
		Assert.Equal(new[] { red, red, "", red, blue, blue, blue }, gems());

		// Each click moves the clicked gem into the gap. With the move above and the last one
		// below, this makes 1 + 13 + 1 = 15 moves, the fewest for three gems a side (3 × (3 + 2)).
		foreach (int cell in new[] { 5, 6, 4, 2, 1, 3, 5, 7, 6, 4, 2, 3, 5 })
			ClickCenter(string.Format("CastleTreasureRoomChestPopUp.Cell{0:00}", cell));
		// Before the last move the key is unset, not "0".
		Assert.Null(Meta("CastleTreasureRoomChestPopUp", "PuzzleState"));
		ClickCenter("CastleTreasureRoomChestPopUp.Cell04");
		// These frames close the popup and leave the room on top.
		Frames(5);

		Assert.Equal(new[] { blue, blue, blue, "", red, red, red }, gems());
		Assert.Equal("1", Meta("CastleTreasureRoomChestPopUp", "PuzzleState"));
		Assert.Null(P.CurrentCloseUpLocation);
		Assert.Equal("CastleTreasureRoom", GC.GetTopmostLocationVC().Location.ID);
		Assert.False(Entity("CastleTreasureRoom.Chest").LocationAppearence.Enabled);
		Assert.True(Entity("CastleTreasureRoom.ChestOpen").LocationAppearence.Enabled);
	}
}
