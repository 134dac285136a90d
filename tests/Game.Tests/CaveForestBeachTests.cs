/*
 * Plays the cave, beach and forest puzzles through GameScene's input helpers and checks the game's
 * state afterwards: current and close-up locations, whether entities are shown and clickable,
 * location meta properties, objectives, journal entries and hints. Every test starts a fresh game
 * with NewGame, directly or through ToCave, so no test depends on another's progress. PickUp and
 * TakeInventoryItem move an item from the world into the inventory and from there onto the cursor,
 * where the next click uses it. RunQueue drains the location's main flow channel so scripted
 * sequences end before the asserts that follow.
 */
using System.Linq;
using HOGFramework.model;
using UnityEngine;
using Xunit;
using static GameScene;

// The cave, beach, caravan camp and scary forest scripts on the shipped data (Resources/Game): CaveInterior
// (cannon-ball scale), its floor-button puzzle, the crab close-up, the caravan-camp intro, the sound garden's
// gates and notes, and the beast-trap gear train, each reached from Intro through IntroRoad's exit to the cave.
public class CaveForestBeachTests
{
	// An entity picked up to the inventory, its announcer clicked away.
	static void PickUp(string entityId)
	{
		// The 20-frame waits let the pickup and its announcer run, and the click at (100, 100)
		// dismisses the announcer so a later click is not taken by it.
		Click(entityId);
		Frames(20);
		Click(100, 100);
		Frames(20);
	}

	static void TakeInventoryItem(string entityId)
	{
		// The cell name is 1-based in inventory order: an item at index 1, after the tutorial's
		// key at index 0, sits in cell Obj02; the item must already be in the inventory.
		int slot = P.Inventory.Entities.ToList().IndexOf(Entity(entityId)) + 1;
		// The pointer is moved near the top and 30 frames run before the cell's bounds are read,
		// so the click goes where the cell is after that wait.
		Move(300, 15);
		Frames(30);
		Widget cell = GC.hud.GetWidgetByPath(string.Format("InvArea/Inv/Obj{0:00}", slot));
		Vector2 center = cell.WorldBoundsStatic.Center;
		Click(center.x, center.y);
		// With the item on the cursor, the next click on a slot or area uses it.
		Assert.Equal(Entity(entityId), P.Cursor);
	}

	// From Intro by IntroRoad's exit to the cave.
	static void ToCave()
	{
		NewGame();
		PickUpKey();
		Click(900, 350);	// Intro's exit to IntroRoad
		Frames(5);
		// A click by entity id runs five frames after it, so the location has already changed by
		// the assert.
		Click("IntroRoad.ToCaveInterior");
		Assert.Equal("CaveInterior", P.CurrentLocation.ID);
	}

	// The missing 8lb ball, fetched from the rope at the beach and put into the basket.
	static void PlaceMissingBall()
	{
		Click("CaveInterior.ToBeachArea");
		Click("BeachScene.Rope");
		PickUp("BeachScene_RopeWithHandingBallPopup.Cannonball");
		Click(100, 650);	// out of the close-up
		Click("BeachScene.ToCave");
		TakeInventoryItem("BeachScene_RopeWithHandingBallPopup.Cannonball");
		// Using the held ball on the basket area places it; it then shows as Ball04.
		Click("CaveInterior.BoxArea");
	}

	// Plays the location's queued states to their end, skipping a cutscene.
	static void RunQueue()
	{
		FlowChannel channel = P.CurrentLocation.LocationScript.MainChannel;
		bool escape = false;
		// Bounded at 30 × 20 = 600 frames; if the channel is still not empty by then, the assert
		// below fails.
		for (int i = 0; i < 30 * 20 && !channel.IsEmpty(); i++)
		{
			// While a cutscene runs, Escape is flipped every frame, so it goes down and up in turn
			// instead of staying held.
			if (!Cutscene.IsFinished())
				Input.SetKey(KeyCode.Escape, escape = !escape);
			Frames(1);
		}
		// Released afterwards so Escape is not left down for the test's later input.
		Input.SetKey(KeyCode.Escape, false);
		Assert.True(channel.IsEmpty());
	}

	[Fact]
	public void ThreeBallsWeighingTwentyOneRaiseTheChest()
	{
		ToCave();
		Assert.Equal(PlayerObjective.ObjectiveState.New, P.Objectives.Single(o => o.ID == "LookAtContraption").State);
		Click("CaveInterior.Ball01");
		Assert.Contains("One of the cannon balls is missing", HintText());
		PlaceMissingBall();
		Assert.True(Entity("CaveInterior.Ball04").LocationAppearence.Enabled);

		// The balls weigh powers of two (1, 2, 4, 8, 16 and 32 lb for Ball01 to Ball06), so these
		// three make 1 + 4 + 16 = 21.
		foreach (string ball in new[] { "Ball01", "Ball03", "Ball05" })
			Click("CaveInterior." + ball);
		// A clicked ball's own entity is hidden and its place on the scale becomes clickable.
		Assert.False(Entity("CaveInterior.Ball03").LocationAppearence.Enabled);
		Assert.True(Entity("CaveInterior.BallPlace03").LocationPerformanceEnabled);
		Click("CaveInterior.Lever");
		Assert.NotNull(GC.GetTopmostLocationVC().GetActiveAnimation("RaiseChest"));
		Frames(40);
		// Forty frames in, the cutscene is still running, so RunQueue is needed to reach its end.
		Assert.False(Cutscene.IsFinished());
		RunQueue();

		Assert.Contains("Entry02", P.JournalEntries);
		Assert.Equal(PlayerObjective.ObjectiveState.Completed, P.Objectives.Single(o => o.ID == "LookAtContraption").State);
		Assert.Equal(PlayerObjective.ObjectiveState.New, P.Objectives.Single(o => o.ID == "GetTheCylinder").State);
		// Once the chest is raised the balls no longer take clicks, while the way to the beach
		// stays open.
		Assert.False(Entity("CaveInterior.Ball02").LocationPerformanceEnabled);
		Assert.True(Entity("CaveInterior.ToBeachArea").LocationPerformanceEnabled);

		Click("CaveInterior.SunkenChest");	// raised: the cylinder inside leads to the caravan camp
		Assert.Equal("CaveInterior_SunkenChestPopup", P.CurrentCloseUpLocation.ID);
		Click("CaveInterior_SunkenChestPopup.Obj_cylinder");
		Assert.Null(P.CurrentCloseUpLocation);
		Assert.Equal("CaravanCampIntro", P.CurrentLocation.ID);
	}

	[Fact]
	public void TheUseThisHereHintPointsFirstAtTheItemsInventoryCell()
	{
		ToCave();
		Click("CaveInterior.ToBeachArea");
		Click("BeachScene.Rope");
		PickUp("BeachScene_RopeWithHandingBallPopup.Cannonball");
		Click(100, 650);	// out of the close-up
		Click("BeachScene.ToCave");

		// The cannonball is only picked up, not held, so the hint points at its inventory cell,
		// Obj02 because the key holds Obj01.
		Click(GC.hud.GetWidgetByPath("Right/BtnHint"));
		Assert.Contains("Use this here", HintText());
		Vector2 cell = GC.hud.GetWidgetByPath("InvArea/Inv/Obj02").WorldBoundsStatic.Center;
		// The hint marker's position, read from the first child of the Hint Targets object, must
		// equal the cell's centre exactly.
		Assert.Equal(cell, GC.transform.Find("Hint Targets").GetChild(0).GetComponent<HintTarget>().position);
	}

	[Fact]
	public void AWrongWeightDropsTheChestAndGivesTheBallsBack()
	{
		ToCave();
		PlaceMissingBall();

		foreach (string ball in new[] { "Ball01", "Ball02", "Ball03" })	// 1 + 2 + 4 lb
			Click("CaveInterior." + ball);
		Click("CaveInterior.Lever");
		Assert.NotNull(GC.GetTopmostLocationVC().GetActiveAnimation("RaiseChestLight"));
		RunQueue();
		// After a wrong weight the balls come back: Ball03 is shown again and its place on the
		// scale no longer takes clicks.
		Assert.True(Entity("CaveInterior.Ball03").LocationAppearence.Enabled);
		Assert.False(Entity("CaveInterior.BallPlace01").LocationPerformanceEnabled);

		foreach (string ball in new[] { "Ball01", "Ball03", "Ball06" })	// 1 + 4 + 32 lb
			Click("CaveInterior." + ball);
		Click("CaveInterior.Lever");
		// At 37 lb the heavy raise plays instead; the chest is not raised for good, so no journal
		// entry is added.
		Assert.NotNull(GC.GetTopmostLocationVC().GetActiveAnimation("RaiseChestHeavy"));
		RunQueue();
		Assert.True(Entity("CaveInterior.Ball06").LocationPerformanceEnabled);
		Assert.DoesNotContain("Entry02", P.JournalEntries);
	}

	[Fact]
	public void TheCrabCaughtWithThePegGivesTheButtonPieceForTheFloorButtons()
	{
		ToCave();
		Click("CaveInterior.ToBeachArea");
		PickUp("BeachScene.WoodenPeg");
		Click("BeachScene.Crab");
		Assert.Equal("BeachScene_CrabPopup", P.CurrentCloseUpLocation.ID);
		// The piece in the crab close-up cannot be taken until the peg has been used.
		Assert.False(Entity("BeachScene_CrabPopup.PuzzlePiece").LocationPerformanceEnabled);
		TakeInventoryItem("BeachScene.WoodenPeg");
		Click("BeachScene_CrabPopup.PegArea01");
		// Using the peg on its area takes it off the cursor.
		Assert.Null(P.Cursor);
		// After 40 frames the crab's throw is still playing, but the piece can already be clicked.
		Frames(40);
		Assert.True(Entity("BeachScene_CrabPopup.PuzzlePiece").LocationPerformanceEnabled);
		Assert.NotNull(GC.GetTopmostLocationVC().GetActiveAnimation("ThrowRight"));
		PickUp("BeachScene_CrabPopup.PuzzlePiece");
		Click(100, 650);	// out of the close-up
		Click("BeachScene.ToCave");
		Click("CaveInterior.ToFloorPuzzle");
		Assert.Equal("CaveInterior_EntranceFloorLogicPuzzle", P.CurrentLocation.ID);
		var puzzleVC = Assert.IsType<PuzzleVC>(GC.GetTopmostLocationVC());
		Assert.False(puzzleVC.PuzzleUIEnabled);	// no bar, so no Skip, before the piece is placed

		Click("CaveInterior_EntranceFloorLogicPuzzle.Off5");
		// Before the piece is placed, pressing a button only shows a hint.
		Assert.Contains("This slot is missing a button piece.", HintText());
		TakeInventoryItem("BeachScene_CrabPopup.PuzzlePiece");
		Click("CaveInterior_EntranceFloorLogicPuzzle.Slot");
		Assert.True(puzzleVC.PuzzleUIEnabled);

		Click("CaveInterior_EntranceFloorLogicPuzzle.Off5");
		Click("CaveInterior_EntranceFloorLogicPuzzle.Off2");	// wrong: 1 comes second
		// A wrong press marks the wrong button and resets the sequence, so the first button goes
		// back to its off graphic.
		Assert.Equal("Game/CaveInterior_EntranceFloorLogicPuzzle/Wrong2.ani", Entity("CaveInterior_EntranceFloorLogicPuzzle.Off2").LocationAppearence.GraphicsURL);
		Assert.Equal("Game/CaveInterior_EntranceFloorLogicPuzzle/off5.png", Entity("CaveInterior_EntranceFloorLogicPuzzle.Off5").LocationAppearence.GraphicsURL);
		// The right order is 5, 1, 8, 2, 4, 6, 3 and finally 7; after these seven presses
		// PuzzleState is 1, and the eighth makes it 2.
		foreach (char button in "5182463")
			Click("CaveInterior_EntranceFloorLogicPuzzle.Off" + button);
		Assert.Equal("Game/CaveInterior_EntranceFloorLogicPuzzle/Pressed3.ani", Entity("CaveInterior_EntranceFloorLogicPuzzle.Off3").LocationAppearence.GraphicsURL);
		Assert.Equal("1", P.CurrentLocation.MetaProperties["PuzzleState"]);
		Vector2 last = Entity("CaveInterior_EntranceFloorLogicPuzzle.Off7").LocationAppearence.Bounds.Center;
		Click(last.x, last.y);

		// Solving shows at once: the reward popup plays, the top starts opening and the puzzle bar
		// is hidden.
		Assert.Equal("2", P.CurrentLocation.MetaProperties["PuzzleState"]);
		Assert.True(Playing("REWARD_ITEM_CONGRATULATIONS_POPUP_2"));
		Assert.NotNull(puzzleVC.GetActiveAnimation("TopOpening"));
		Assert.False(puzzleVC.PuzzleUIEnabled);
		// A solved puzzle's buttons no longer take clicks.
		Assert.False(Entity("CaveInterior_EntranceFloorLogicPuzzle.Off1").LocationPerformanceEnabled);
	}

	[Fact]
	public void TheCaravanCampIntroPlaysChapterOneAndGoesOnToTheCampWithTheCylinder()
	{
		NewGame();
		PickUpKey();
		// Going straight to the intro location starts chapter 1 and its narrated cutscene.
		GoTo("CaravanCampIntro");
		Assert.Equal(1, P.CurrentChapter);
		Assert.False(Cutscene.IsFinished());
		Assert.True(Playing("intro_narration2"));
		RunQueue();
		// After the queue, five more frames bring the game to the camp with the HUD controls back.
		Frames(5);

		Assert.Equal("CaravanCamp", P.CurrentLocation.ID);
		Assert.True(GC.hud.ControlsContainer.Active);
		// The cylinder ends up in the inventory and out of the chest close-up, though this test
		// never clicked it.
		Assert.Contains(Entity("CaveInterior_SunkenChestPopup.Obj_cylinder"), P.Inventory.Entities);
		Assert.False(P.Locations["CaveInterior_SunkenChestPopup"].EntitiesInLocation.Contains(Entity("CaveInterior_SunkenChestPopup.Obj_cylinder")));
		Click("CaravanCamp.ToForest");
		Assert.Equal("ScaryForest", P.CurrentLocation.ID);
	}

	[Fact]
	public void TheGatesLightWhenTheDisksAreTurnedAndSwapped()
	{
		NewGame();
		PickUpKey();
		GoTo("ScaryForest");
		Click("ScaryForest.ToGates");
		Assert.Equal("ScaryForestSoundGardenGatesPuzzle", P.CurrentLocation.ID);
		Assert.True(((PuzzleVC)GC.GetTopmostLocationVC()).PuzzleUIEnabled);
		Assert.False(GC.transform.Find("PuzzleArea/BtnBack/BtnSkip").gameObject.activeSelf);	// Skip comes after a while
		Entity glow15 = Entity("ScaryForestSoundGardenGatesPuzzle.Glow_01_05"), glow26 = Entity("ScaryForestSoundGardenGatesPuzzle.Glow_02_06");
		Assert.False(glow15.LocationAppearence.Enabled);

		Click(300, 200);	// Disk_01, turned by 30 degrees a click
		Click(300, 200);
		// Two turns of 30 degrees, 60 in all, light the glow between gates 01 and 05 in blue.
		Assert.True(glow15.LocationAppearence.Enabled);
		Assert.Equal("Game/ScaryForestSoundGardenGatesPuzzle/Glow_Blue.png", glow15.LocationAppearence.GraphicsURL);
		Assert.False(glow26.LocationAppearence.Enabled);

		Drag(490, 200, 395, 295);	// Disk_03 onto Disk_06
		Assert.True(glow26.LocationAppearence.Enabled);
		// The Solved animation starts two frames later, and forty frames after that the puzzle is
		// marked finished and the game is back in the forest.
		Frames(2);
		Assert.NotNull(GC.GetTopmostLocationVC().GetActiveAnimation("Solved"));
		Frames(40);
		Assert.Equal("1", P.Locations["ScaryForestSoundGardenGatesPuzzle"].MetaProperties["PuzzleFinished"]);
		Assert.Equal("ScaryForest", P.CurrentLocation.ID);
	}

	[Fact]
	public void TheHarpNotesSlidToTheirHeightsPlayTheTune()
	{
		NewGame();
		PickUpKey();
		GoTo("ScaryForest");
		Click("ScaryForest.ToHarps");
		Assert.Equal("ScaryForestSoundGardenPuzzle", P.CurrentLocation.ID);
		float[] targets = { 272f, 459f, 468f, 452f };	// 0, 1, 1 and 5/6 of each line
		for (int i = 0; i < 4; i++)
		{
			Vector2 center = Entity(string.Format("ScaryForestSoundGardenPuzzle.Note{0:00}", i + 1)).LocationAppearence.Bounds.Center;
			// Each note is dragged straight up or down from its centre to its target height,
			// keeping its x.
			Drag(center.x, center.y, center.x, targets[i]);
		}
		Assert.Equal("1", P.Locations["ScaryForestSoundGardenPuzzle"].MetaProperties["PuzzleFinished"]);
		// Once the tune is finished, the notes no longer take drags.
		Assert.False(Entity("ScaryForestSoundGardenPuzzle.Note01").LocationPerformanceEnabled);
		Frames(2);
		Assert.NotNull(GC.GetTopmostLocationVC().GetActiveAnimation("Final"));
		Frames(40);
		Assert.Equal("ScaryForest", P.CurrentLocation.ID);
		Assert.Null(GC.transform.Find("PuzzleArea"));	// the bar went with the puzzle
	}

	[Fact]
	public void TheTrapPartsPlacedOpenTheGearTrainPuzzle()
	{
		NewGame();
		PickUpKey();
		GoTo("ScaryForest");
		PickUp("ScaryForest.TrapParts");
		Click("ScaryForest.Trap");
		Assert.Equal("ForestBeastTrap_PuzzlePopUp", P.CurrentCloseUpLocation.ID);
		TakeInventoryItem("ScaryForest.TrapParts");
		// Using the parts on the mechanism sets AllPartsPlaced, closes the close-up and moves to
		// the gear-train location with the puzzle bar shown.
		Click("ForestBeastTrap_PuzzlePopUp.Mechanism");

		Assert.Equal("1", P.Locations["ForestBeastTrap_PuzzlePopUp"].MetaProperties["AllPartsPlaced"]);
		Assert.Null(P.CurrentCloseUpLocation);
		Assert.Equal("ForestBeastTrap_Puzzle", P.CurrentLocation.ID);
		Assert.True(((PuzzleVC)GC.GetTopmostLocationVC()).PuzzleUIEnabled);
	}

	[Fact]
	public void AJammedGearTrainDoesNotTurnAndAFreeOneTurnsTheGoldGear()
	{
		NewGame();
		PickUpKey();
		GoTo("ForestBeastTrap_Puzzle");
		// The view controller is kept so its animations can be checked after the lever clicks.
		LocationVC vc = GC.GetTopmostLocationVC();
		Drag(846, 271, 447, 373);	// Gear03 between the gold gears
		// The dropped gear's centre lands exactly on the drag's end point.
		Assert.Equal(new Vector2(447, 373), Entity("ForestBeastTrap_Puzzle.Gear03").LocationAppearence.Bounds.Center);
		Drag(595, 272, 397, 273);	// Gear02 meshing with both Gear03 and the driving gold gear: a jam
		Click("ForestBeastTrap_Puzzle.LeverWheel");
		// A jammed train starts no Action animation, and Gear03 is still unrotated 120 frames
		// later.
		Assert.Null(vc.GetActiveAnimation("Action"));
		Frames(120);
		Assert.Equal(0f, Entity("ForestBeastTrap_Puzzle.Gear03").LocationAppearence.Rotation);

		Drag(397, 273, 897, 573);	// Gear02 out of the way
		Click("ForestBeastTrap_Puzzle.LeverWheel");
		// With the train free the lever plays Action02; the gold gear is turning within 30 frames
		// and the puzzle is solved within 100 more.
		Assert.NotNull(vc.GetActiveAnimation("Action02"));
		Frames(30);
		Assert.NotEqual(0f, Entity("ForestBeastTrap_Puzzle.Gold01").LocationAppearence.Rotation);
		Frames(100);
		Assert.Equal("1", P.Locations["ForestBeastTrap_Puzzle"].MetaProperties["PuzzleSolved"]);
		Assert.Equal("ScaryForest", P.CurrentLocation.ID);
	}
}
