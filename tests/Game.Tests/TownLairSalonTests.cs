/*
 * These tests play the town, lair and salon puzzles on the shipped data. Each starts a new game,
 * takes the key and travels, then clicks and drags at world points through GameScene's input. The
 * helpers wait on the shared controller GC and player P: Settle until queued states finish, Until
 * for a condition, and Plays for an animation. Checks read entity appearances, location meta
 * properties and the inventory.
 */
using System.Linq;
using HOGFramework;
using HOGFramework.model;
using UnityEngine;
using Xunit;
using static GameScene;

// The town, the lair and Fouquet's salon on the shipped data: Town (reached from IntroRoad) leads to
// Raphael's kitchen (the pie), the dressing room (the disguise), the tavern box (a close-up), the salon
// (the cylinder close-up, the element box) and the lair cave (the skulls, then the inner sanctum).
// Points are in the world (= location pixels, y up).
public class TownLairSalonTests
{
	// Presses on one point, moves to another and lets go there (straight there, two frames after: this file's
	// own, not GameScene.Drag, which moves half way first).
	static void Drag(float x0, float y0, float x1, float y1)
	{
		// The button goes down on the first point and one frame passes, then it is released at the
		// second point. Two more frames let the drop take effect.
		Move(x0, y0);
		Input.SetMouseButton(0, true);
		Frames(1);
		Move(x1, y1);
		Input.SetMouseButton(0, false);
		Frames(2);
	}

	// Runs frames until the location's queued states are done.
	static void Settle()
	{
		// Waits until the main channel is empty and mouse input is not blocked, for at most 300
		// frames, and then always runs one frame more.
		for (int i = 0; i < 300 && !(P.TopmostLocation.LocationScript.MainChannel.IsEmpty() && !GC.BlockMouseInput); i++) Frames(1);
		Frames(1);
	}

	/// <summary>
	/// Shown reads the appearance's Enabled flag, and Active reads the Enabled flag of its
	/// Performance.
	/// </summary>
	static bool Shown(string id) { return Entity(id).LocationAppearence.Enabled; }

	static bool Active(string id) { return Entity(id).LocationAppearence.Performance.Enabled; }

	/// <summary>
	/// If the topmost location's view is not a PuzzleVC, the cast yields null and the property read
	/// throws.
	/// </summary>
	static bool PuzzleUIShown() { return (GC.GetTopmostLocationVC() as PuzzleVC).PuzzleUIEnabled; }

	// Runs frames until the condition holds (for at most three seconds).
	static void Until(System.Func<bool> condition)
	{
		// A timeout does not fail here; the assertion that follows does.
		for (int i = 0; i < 90 && !condition(); i++) Frames(1);
	}

	// Runs frames until the topmost location plays the animation; true if it does.
	static bool Plays(string animationId)
	{
		// The animation is checked before each frame, so one that is already playing returns true
		// without a frame being run.
		for (int i = 0; i < 90; i++, Frames(1))
			if (GC.GetTopmostLocationVC().GetActiveAnimation(animationId) != null) return true;
		return false;
	}

	static void DragTo(string id, string target)
	{
		// The drag goes from the centre of one entity's bounds to the centre of the other's.
		Vector2 from = Entity(id).LocationAppearence.Bounds.Center, to = Entity(target).LocationAppearence.Bounds.Center;
		Drag(from.x, from.y, to.x, to.y);
	}

	[Fact]
	public void ThePieIsBakedFromTheRoadInRaphaelsKitchen()
	{
		NewGame();
		PickUpKey();
		Click(900, 350);	// Intro → IntroRoad
		Frames(5);
		Click(570, 80);		// IntroRoad → Town
		Frames(5);
		Assert.Equal("Town", P.CurrentLocation.ID);
		Click(110, 260);	// Town → the kitchen
		Frames(5);
		Assert.Equal("TownRaphaelHousePiePuzzle", P.CurrentLocation.ID);
		Assert.False(Shown("TownRaphaelHousePiePuzzle.BowlRaspberries"));
		Click(240, 190);	// the berries are brought
		Frames(2);
		Assert.True(Shown("TownRaphaelHousePiePuzzle.BowlRaspberries") && Shown("TownRaphaelHousePiePuzzle.BowlBlackberries") && Shown("TownRaphaelHousePiePuzzle.BowlBlueberries"));
		Assert.False(Shown("TownRaphaelHousePiePuzzle.BerriesArea"));

		// Before the mix, the bowl is dropped back at its own place at 140, 190.
		DragTo("TownRaphaelHousePiePuzzle.BowlRaspberries", "TownRaphaelHousePiePuzzle.MixingBowl");	// not before the mix
		Assert.True(Shown("TownRaphaelHousePiePuzzle.BowlRaspberries"));
		Assert.False(Shown("TownRaphaelHousePiePuzzle.Raspberries"));
		Assert.Equal(new Vector2(140, 190), Entity("TownRaphaelHousePiePuzzle.BowlRaspberries").LocationAppearence.Bounds.Center);

		// Sugar, cornstarch and the spoon make the mix and leave both cups empty.
		foreach (string item in new[] { "CupOfSugar", "CupOfCornstarch", "Spoon" })
			DragTo("TownRaphaelHousePiePuzzle." + item, "TownRaphaelHousePiePuzzle.MixingBowl");
		Assert.True(Shown("TownRaphaelHousePiePuzzle.AfterMix"));
		Assert.True(Shown("TownRaphaelHousePiePuzzle.Cup01Empty") && Shown("TownRaphaelHousePiePuzzle.Cup02Empty"));
		Assert.False(Shown("TownRaphaelHousePiePuzzle.SugarMix") || Shown("TownRaphaelHousePiePuzzle.CornstarchMix"));
		// The three berry bowls and the spoon then turn the mix into MixedBowl.
		foreach (string item in new[] { "BowlRaspberries", "BowlBlackberries", "BowlBlueberries", "Spoon" })
			DragTo("TownRaphaelHousePiePuzzle." + item, "TownRaphaelHousePiePuzzle.MixingBowl");
		Assert.True(Shown("TownRaphaelHousePiePuzzle.Bowl01Empty") && Shown("TownRaphaelHousePiePuzzle.Bowl02Empty") && Shown("TownRaphaelHousePiePuzzle.Bowl03Empty"));
		Assert.True(Shown("TownRaphaelHousePiePuzzle.MixedBowl"));
		Assert.False(Shown("TownRaphaelHousePiePuzzle.MixingBowl") || Shown("TownRaphaelHousePiePuzzle.AfterMix"));
		DragTo("TownRaphaelHousePiePuzzle.MixedBowl", "TownRaphaelHousePiePuzzle.PiePlate");
		DragTo("TownRaphaelHousePiePuzzle.LinePie", "TownRaphaelHousePiePuzzle.PiePlate");
		Assert.True(Shown("TownRaphaelHousePiePuzzle.MixBerry") && Shown("TownRaphaelHousePiePuzzle.MixingBowl"));
		Assert.False(Shown("TownRaphaelHousePiePuzzle.LinePie"));
		Assert.True(Shown("TownRaphaelHousePiePuzzle.CrustLinedPie"));

		Click(790, 360);	// the pie
		Frames(20);
		Click(100, 600);	// its announcer
		Frames(20);
		Assert.Contains(Entity("TownRaphaelHousePiePuzzle.CrustLinedPie"), P.Inventory.Entities);
		// The puzzle is left through its close button, which goes back to Town.
		Click(GC.transform.Find("PuzzleArea").GetComponent<Widget>().GetWidgetByPath("BtnBack/BtnClose"));
		Frames(5);
		Assert.Equal("Town", P.CurrentLocation.ID);
	}

	[Fact]
	public void TheTavernBoxStaysShutUntilTheLetterIsRead()
	{
		NewGame();
		PickUpKey();
		GoTo("Town");
		Click(470, 260);	// the tavern box
		Frames(5);
		Assert.Equal("TownTavernBackRoomPuzzle", P.CurrentCloseUpLocation.ID);
		Assert.False(PuzzleUIShown());
		Assert.True(Shown("TownTavernBackRoomPuzzle.InteractionArea"));

		// While the letter is unread the box does not react: Symbol01 stays Sun and Up01 is
		// inactive.
		Click(260, 470);	// Up01, under the interaction area
		Settle();
		Assert.Equal("Game/TownTavernBackRoomPuzzle/Symbol_Sun.png", Entity("TownTavernBackRoomPuzzle.Symbol01").LocationAppearence.GraphicsURL);
		Assert.False(Active("TownTavernBackRoomPuzzle.Up01"));
	}

	[Fact]
	public void TheTavernBoxOpensToItsCombination()
	{
		NewGame();
		PickUpKey();
		// Setting this meta property enables the puzzle UI and hides the interaction area.
		P.Locations["TownTavernBackRoomPuzzle"].MetaProperties["PuzzleEnabled"] = "1";	// as the beast chamber's letter sets it
		GoTo("Town");
		Click(470, 260);
		Settle();
		Assert.True(PuzzleUIShown());
		Assert.False(Shown("TownTavernBackRoomPuzzle.InteractionArea"));

		// from Sun (2) to MHead 3, Eclipse 1, Werewolf 0, Eclipse 1, Wolf 7; Up steps back, Down forward
		Click(260, 260); Settle();
		// The columns sit at x 260, 380, 500, 620 and 740, with Up at y 470 and Down at y 260.
		// Column 2 goes Up once, from 2 to 1.
		Click(380, 470); Settle();
		// Column 3 goes Up twice, from 2 to 0.
		Click(500, 470); Settle();
		Click(500, 470); Settle();
		Assert.Equal("Game/TownTavernBackRoomPuzzle/Symbol_Werewolf.png", Entity("TownTavernBackRoomPuzzle.Symbol03").LocationAppearence.GraphicsURL);
		Assert.False(Active("TownTavernBackRoomPuzzle.Up03"));	// nothing before the first symbol
		Assert.Equal("Game/TownTavernBackRoomPuzzle/BtnDis01.ani", Entity("TownTavernBackRoomPuzzle.Up03").LocationAppearence.GraphicsURL);
		// Column 4 goes Up once, from 2 to 1. Column 5 then needs five Downs, from 2 to 7.
		Click(620, 470); Settle();
		for (int i = 0; i < 4; i++) { Click(740, 260); Settle(); }
		Assert.Null(Meta("TownTavernBackRoomPuzzle", "PuzzleFinished"));
		// The fifth Down is followed by only two frames, so the finished state is seen before
		// anything else settles.
		Click(740, 260);
		Frames(2);

		Assert.Equal("1", Meta("TownTavernBackRoomPuzzle", "PuzzleFinished"));
		Assert.False(PuzzleUIShown());
		Assert.Equal("Game/TownTavernBackRoomPuzzle/Symbol_Wolf.png", Entity("TownTavernBackRoomPuzzle.Symbol05").LocationAppearence.GraphicsURL);
		// Once finished, every Up and Down arrow is inactive.
		Assert.All(Enumerable.Range(1, 5), i => Assert.False(Active("TownTavernBackRoomPuzzle.Up0" + i) || Active("TownTavernBackRoomPuzzle.Down0" + i)));
		Assert.True(Plays("Open"));
		Until(() => P.Objectives.Any(o => o.ID == "FindAnnePeloisInSanctum"));
		Assert.Equal(PlayerObjective.ObjectiveState.New, P.Objectives.Single(o => o.ID == "FindAnnePeloisInSanctum").State);
	}

	[Fact]
	public void TheDisguiseIsMadeOfFourItemsOnTheMannequin()
	{
		NewGame();
		PickUpKey();
		GoTo("TownTheaterDressingRoom");
		string[] items = { "ItemNeclace", "ItemCloak", "ItemEyepatch", "ItemSash" };
		for (int i = 0; i < 4; i++)
		{
			// The four items sit 70 apart along y 185. Each pickup is followed by a click on its
			// announcer.
			Click(125 + i * 70, 185);
			Frames(20);
			Click(100, 600);
			Frames(20);
		}
		for (int i = 0; i < 4; i++)
		{
			Assert.Null(Meta("TownTheaterDressingRoom", "DisquiseMade"));
			// The pointer rests at 300, 15 for 30 frames before inventory slot Obj02 is clicked.
			// Each round, the next item in order must be the one in that slot.
			Move(300, 15);
			Frames(30);
			Click(GC.hud.GetWidgetByPath("InvArea/Inv/Obj02"));
			Assert.Equal(Entity("TownTheaterDressingRoom." + items[i]), P.Cursor);
			Click(510, 350);	// the Mannequin
			Frames(5);
		}
		Frames(20);

		// The fourth item on the mannequin makes the disguise, hides the worn pieces and
		// deactivates the mannequin.
		Assert.Equal("1", Meta("TownTheaterDressingRoom", "DisquiseMade"));
		Assert.All(new[] { "EclipseNeclace", "CloakBig", "Eyepatch", "RedSash" }, id => Assert.False(Shown("TownTheaterDressingRoom." + id)));
		Assert.False(Active("TownTheaterDressingRoom.Mannequin"));
		Click(100, 600);	// the disguise's announcer
		Frames(20);
		Assert.Contains(Entity("TownTheaterDressingRoom.DressedCloak"), P.Inventory.Entities);
	}

	[Fact]
	public void TheCylinderWheelsOpenTheCylinderAndItsPoemEnablesTheElementBox()
	{
		NewGame();
		PickUpKey();
		GoTo("FouquetsSalon");
		Click(360, 330);	// the cylinder
		Frames(5);
		Assert.Equal("Fouquets_CylinderPuzzlePopUp", P.CurrentCloseUpLocation.ID);
		Assert.False(PuzzleUIShown());
		Click(360, 300);	// the closed cylinder
		Frames(2);
		Assert.True(PuzzleUIShown());
		Assert.False(Shown("Fouquets_CylinderPuzzlePopUp.ClosedCylinder"));

		Vector2[] wheels = { new Vector2(509, 336), new Vector2(614, 518), new Vector2(405, 518) };
		// The wheels are turned in the order 0, 2, 0, 0. Each click starts a rotation that runs 30
		// frames, and the fifth turn, of wheel 2, solves the puzzle.
		foreach (int wheel in new[] { 0, 2, 0, 0 })
		{
			Click(wheels[wheel].x, wheels[wheel].y);
			Assert.True(Playing("Rotate"));
			Frames(30);
		}
		Assert.Null(Meta("Fouquets_CylinderPuzzlePopUp", "PuzzleSolved"));
		Assert.False(Shown("Fouquets_CylinderPuzzlePopUp.OpenedCylinder"));
		Click(wheels[2].x, wheels[2].y);
		Until(() => Meta("Fouquets_CylinderPuzzlePopUp", "PuzzleSolved") != null);

		Assert.Equal("1", Meta("Fouquets_CylinderPuzzlePopUp", "PuzzleSolved"));
		Assert.True(Playing("REWARD_ITEM_CONGRATULATIONS_POPUP_2"));
		Assert.All(Enumerable.Range(1, 6), i => Assert.True(Shown("Fouquets_CylinderPuzzlePopUp.Glow0" + i)));
		// Piece 06 ends centred at 509, 216.
		Assert.Equal(new Vector2(509, 216), Entity("Fouquets_CylinderPuzzlePopUp.06").LocationAppearence.Bounds.Center);
		Assert.False(PuzzleUIShown());
		Assert.NotNull(GC.GetTopmostLocationVC().GetActiveAnimation("OpenCylinder"));
		Frames(20);	// the opening shows the poem
		Assert.True(Shown("Fouquets_CylinderPuzzlePopUp.OpenedCylinder"));

		Click(509, 455);	// the opened cylinder
		Frames(5);
		// Clicking the opened cylinder sets PuzzleSolved to 2, closes the close-up and enables the
		// element box.
		Assert.Equal("2", Meta("Fouquets_CylinderPuzzlePopUp", "PuzzleSolved"));
		Assert.Null(P.CurrentCloseUpLocation);
		Assert.Equal("1", Meta("FouquetsSalonPuzzle", "PuzzleEnabled"));
	}

	[Fact]
	public void TheElementKnobsGoBackOnAWrongSpotAndOpenTheBoxOnTheRightOnes()
	{
		NewGame();
		PickUpKey();
		GoTo("FouquetsSalon");
		Click(730, 350);	// the element box
		Frames(5);
		Assert.Equal("FouquetsSalonPuzzle", P.CurrentLocation.ID);
		// While the puzzle is not enabled, the knob stays at 511.
		Drag(325, 531, 325, 313);	// shut: the knob stays
		Assert.Equal(511, Entity("FouquetsSalonPuzzle.Btn01").LocationAppearence.Bounds.Min.y);

		P.Locations["FouquetsSalonPuzzle"].MetaProperties["PuzzleEnabled"] = "1";	// as the cylinder's poem sets it
		Drag(325, 531, 325, 313);	// Btn01 up: right
		// The drag of 218 up moves Btn01 from 511 to 293.
		Assert.Equal(293, Entity("FouquetsSalonPuzzle.Btn01").LocationAppearence.Bounds.Min.y);
		Assert.Equal(231, Entity("FouquetsSalonPuzzle.Spring01").LocationAppearence.Bounds.Size.y, 3);
		Assert.True(Playing("BoxPuzzle_CorrectPosition"));
		// A right knob raised and then a wrong knob raised sends every knob back to 511.
		Drag(440, 531, 440, 313);	// Btn02 up: wrong, all go back
		Assert.True(Playing("BoxPuzzle_WrongUseAllGoBack"));
		Assert.Equal(511, Entity("FouquetsSalonPuzzle.Btn01").LocationAppearence.Bounds.Min.y);
		Assert.Equal(511, Entity("FouquetsSalonPuzzle.Btn02").LocationAppearence.Bounds.Min.y);

		Drag(325, 531, 325, 313);
		// Btn02 is raised only 109, half of 218, and the test later expects it to end at 402,
		// which is 511 minus 109.
		Drag(440, 531, 440, 422);	// halfway
		Drag(554, 531, 554, 313);
		Assert.Null(Meta("FouquetsSalonPuzzle", "PuzzleFinished"));
		// The last drag is made by hand without trailing frames, so Until can watch for the
		// finish.
		Move(668, 531);
		Input.SetMouseButton(0, true);
		Frames(1);
		Move(668, 313);
		Input.SetMouseButton(0, false);
		Until(() => Meta("FouquetsSalonPuzzle", "PuzzleFinished") != null);

		Assert.Equal("1", Meta("FouquetsSalonPuzzle", "PuzzleFinished"));
		Assert.True(Playing("REWARD_ITEM_CONGRATULATIONS_POPUP_2"));
		Assert.Equal(402, Entity("FouquetsSalonPuzzle.Btn02").LocationAppearence.Bounds.Min.y);
		Assert.All(Enumerable.Range(1, 4), i => Assert.False(Active("FouquetsSalonPuzzle.Btn0" + i)));
		Assert.True(Plays("FinishPuzzle"));
		Assert.False(PuzzleUIShown());
	}

	[Fact]
	public void TheSkullsRouteTheBeamsAndOpenTheWayToTheInnerSanctum()
	{
		NewGame();
		PickUpKey();
		GoTo("Town");
		Click(830, 260);	// Town → the lair
		Frames(5);
		Assert.Equal("LairCave01", P.CurrentLocation.ID);
		Settle();
		Assert.All(new[] { 9, 13, 6 }, i => Assert.False(Shown(string.Format("LairCave01.Ray{0:00}", i))));

		// to 1, 3, 2, 4, 3 from 2: the first skull turns 2 → 3 → 4 → 1; the others only light when those before are right
		int[] clicks = { 3, 1, 0, 2, 1 };
		for (int skull = 0; skull < 5; skull++)
			for (int i = 0; i < clicks[skull]; i++)
			{
				// The way on stays hidden until the last click.
				Assert.False(Shown("LairCave01.ToInnerSanctum"));
				Click(240 + skull * 130, 340);
				if (skull == 4)
					Assert.True(Plays("DoorOpen"));
				Settle();
				if (skull == 0 && i == 0)
				{
					// After the first click, skull 1 shows Skull03 while ray 09 is still off.
					Assert.Equal("Game/LairCave01/Skull03.png", Entity("LairCave01.Skull01").LocationAppearence.GraphicsURL);
					Assert.False(Shown("LairCave01.Ray09"));
				}
				// After the third click on skull 1, rays 9, 13 and 6 light up.
				if (skull == 0 && i == 2)
					Assert.All(new[] { 9, 13, 6 }, n => Assert.True(Shown(string.Format("LairCave01.Ray{0:00}", n))));
			}

		Assert.All(Enumerable.Range(1, 13), i => Assert.True(Shown(string.Format("LairCave01.Ray{0:00}", i))));
		Assert.All(Enumerable.Range(1, 5), i => Assert.False(Active("LairCave01.Skull0" + i)));
		// With every ray lit and every skull deactivated, the way to the inner sanctum shows and
		// takes the click.
		Assert.True(Shown("LairCave01.ToInnerSanctum"));
		Click(520, 520);
		Frames(5);
		Assert.Equal("LairInnerSanctum", P.CurrentLocation.ID);
	}
}
