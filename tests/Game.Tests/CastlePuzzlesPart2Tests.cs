using System.Linq;
using HOGFramework.model;
using UnityEngine;
using Xunit;
using static GameScene;

// The castle scripts on the shipped data: the piece puzzles (CyralinPuzzle through the torn portrait,
// the beast chamber's letter and the chapel's window), the rose door, the ballroom gems, the lane's intro and
// Caprice's cutscene. Points are in the world (= location pixels, y up).
public class CastlePuzzlesPart2Tests
{
	static Vector2 Center(Location location, string entity)
	{
		return location.Entities[entity].LocationAppearence.Bounds.Center;
	}

	// A new game at Intro with the tutorial's Key taken, then at the given location.
	static Location NewGameAt(string locationId)
	{
		NewGame();
		PickUpKey();
		GoTo(locationId);
		return P.Locations[locationId];
	}

	/// <summary>
	/// Fails unless clicking the entity opened the close-up locationId within five frames.
	/// </summary>
	static void OpenCloseUp(string locationId, string entity)
	{
		Click(Center(P.CurrentLocation, entity));
		Frames(5);
		Assert.Equal(locationId, P.CurrentCloseUpLocation.ID);
	}

	static bool Placed(Entity piece)
	{
		return !piece.LocationAppearence.Performance.Enabled;
	}

	// The middle of an entity drawn turned about its bounds' min (as a piece is: it turns about this middle).
	static Vector2 VisualCenter(Entity entity)
	{
		var appearence = entity.LocationAppearence;
		Vector2 half = appearence.Bounds.Size * 0.5f;
		float radians = appearence.Rotation * Mathf.Deg2Rad;
		return appearence.Bounds.Min + new Vector2(half.x * Mathf.Cos(radians) - half.y * Mathf.Sin(radians), half.x * Mathf.Sin(radians) + half.y * Mathf.Cos(radians));
	}

	/// <summary>
	/// Turns the point back by the piece's angle into the piece's own frame. Points on an edge
	/// count as inside.
	/// </summary>
	static bool Inside(Entity entity, Vector2 point)
	{
		var appearence = entity.LocationAppearence;
		float radians = -appearence.Rotation * Mathf.Deg2Rad;
		Vector2 d = point - appearence.Bounds.Min;
		Vector2 local = new Vector2(d.x * Mathf.Cos(radians) - d.y * Mathf.Sin(radians), d.x * Mathf.Sin(radians) + d.y * Mathf.Cos(radians));
		return local.x >= 0 && local.y >= 0 && local.x <= appearence.Bounds.Size.x && local.y <= appearence.Bounds.Size.y;
	}

	// Whether a loose piece above the given one takes a click at the point.
	static bool Covered(Location location, Entity piece, Vector2 point)
	{
		var entities = location.EntitiesInLocation;
		for (int i = entities.IndexOf(piece) + 1; i < entities.Count; i++)
			if (entities[i].ID.StartsWith("Part") && entities[i].LocationAppearence.Enabled && !Placed(entities[i]) && Inside(entities[i], point))
				return true;
		return false;
	}

	// Points inside a piece, 6 px in from its corners and the middles of its sides, the first towards the middle of the board.
	static System.Collections.Generic.IEnumerable<Vector2> Grips(Entity piece, Vector2 toMiddle)
	{
		Vector2 center = VisualCenter(piece), half = piece.LocationAppearence.Bounds.Size * 0.5f - new Vector2(6, 6);
		float radians = piece.LocationAppearence.Rotation * Mathf.Deg2Rad;
		return new[] { (1, 1), (-1, 1), (1, -1), (-1, -1), (1, 0), (-1, 0), (0, 1), (0, -1) }
			.Select(side => new Vector2(side.Item1 * half.x, side.Item2 * half.y))
			.Select(local => center + new Vector2(local.x * Mathf.Cos(radians) - local.y * Mathf.Sin(radians), local.x * Mathf.Sin(radians) + local.y * Mathf.Cos(radians)))
			.OrderByDescending(point => Vector2.Dot(point - center, toMiddle));
	}

	// The topmost piece not placed yet: nothing that takes clicks lies over it.
	static Entity TopmostLoosePiece(Location location)
	{
		var entities = location.EntitiesInLocation;
		return Enumerable.Range(0, entities.Count).Select(i => entities[i]).Last(e => e.ID.StartsWith("Part") && e.LocationAppearence.Enabled && !Placed(e));
	}

	// Free places for a piece's centre, away from every slot, whose rotator stays clear of the HUD and the puzzle's buttons.
	static System.Collections.Generic.IEnumerable<Vector2> Parking(Location location)
	{
		switch (location.ID) {
			case "CastleChapelPuzzle":
				return new[] { 190f, 230f, 760f, 800f }.SelectMany(x => Enumerable.Range(0, 9).Select(i => new Vector2(x, 200 + 50 * i)));
			case "CastleUpperHallPortraitPuzzle":
				return Enumerable.Range(0, 10).SelectMany(i => new[] { new Vector2(330 + 40 * i, 560), new Vector2(330 + 40 * i, 530) });
			default:
				return new[] { 750f, 775f }.SelectMany(x => Enumerable.Range(0, 11).Select(i => new Vector2(x, 200 + 40 * i)));
		}
	}

	/// <summary>
	/// 0.71 of the width is about half a square's diagonal, so a piece keeps clear while turned.
	/// Two 50-px pieces need centres more than 71 px apart. When every spot is taken, the first
	/// parking spot is used anyway.
	/// </summary>
	static Vector2 FreeSpot(Location location, Entity piece)
	{
		var entities = location.EntitiesInLocation;
		var others = Enumerable.Range(0, entities.Count).Select(i => entities[i])
			.Where(e => e != piece && e.ID.StartsWith("Part") && e.LocationAppearence.Enabled && !Placed(e)).ToList();
		float radius = piece.LocationAppearence.Bounds.Size.x * 0.71f;
		return Parking(location).Where(spot => others.All(e =>
			(VisualCenter(e) - spot).magnitude > radius + e.LocationAppearence.Bounds.Size.x * 0.71f)).DefaultIfEmpty(Parking(location).First()).First();
	}

	/// <summary>
	/// First throws when every grip is either covered or on the rotator.
	/// </summary>
	static Vector2 Grip(Location location, Entity piece)
	{
		Vector2 center = VisualCenter(piece);
		Vector2 toMiddle = location.LocationScript is CastleChapelPuzzle ? new Vector2(494, 411) - center : new Vector2(512, 400) - center;
		// the rotator (30x30) sits on the piece's middle
		return Grips(piece, toMiddle).First(point => !Covered(location, piece, point)
			&& !(Mathf.Abs(point.x - center.x) < 17 && Mathf.Abs(point.y - center.y) < 17));
	}

	// Plays one piece by the rules: select it, drag it to a free place, turn it with the rotator to the slot's
	// angle, drag it so that its bounds' min lies `offset` from the slot. The slot's pixels are the script's.
	static void PlayPiece(Location location, Entity piece, Vector2 slot, float angle, Vector2 offset)
	{
		var appearence = piece.LocationAppearence;
		Vector2 grip = Grip(location, piece);
		Click(grip);
		Drag(grip, FreeSpot(location, piece) + (grip - VisualCenter(piece)));
		// The drag to the free spot can already snap the piece into a slot; then nothing is left
		// to do.
		if (Placed(piece))
			return;
		// This relies on each rotator click taking 45° off the angle. The outer % 360 + 360
		// handles C#'s negative remainders. For example, 90° to 135° gives (-45 + 360) / 45 = 7
		// clicks.
		int turns = Mathf.RoundToInt(((appearence.Rotation - angle) % 360 + 360) % 360 / 45f) % 8;
		for (int i = 0; i < turns; i++)
			Click(Center(location, "Rotator"));
		Assert.Equal(angle, appearence.Rotation, 3);
		grip = Grip(location, piece);
		// Moves the piece by the gap between its min and slot + offset, with the same grip taken
		// again after turning.
		Drag(grip, grip + (slot + offset - appearence.Bounds.Min));
	}

	/// <summary>
	/// The offset (12,-9) is 15 px off the slot, inside the tolerance that a 21-px offset exceeds.
	/// This makes the snap itself set the exact min asserted below.
	/// </summary>
	static void PlacePiece(Location location, string id, Vector2 slot, float angle)
	{
		Entity piece = location.Entities[id];
		PlayPiece(location, piece, slot, angle, new Vector2(12, -9));
		Assert.True(Placed(piece), id + " is placed");
		Assert.Equal(slot, piece.LocationAppearence.Bounds.Min);
		Assert.Equal(angle, piece.LocationAppearence.Rotation, 3);
	}

	/// <summary>
	/// Each entry is the piece id and the slot's min x and y; every portrait piece sits at 0°.
	/// </summary>
	static readonly (string, float, float)[] PortraitSlots = {
		("Part01", 360, 352), ("Part02", 506, 445), ("Part03", 453, 389), ("Part04", 364, 261), ("Part05", 536, 197), ("Part06", 367, 167) };

	[Fact]
	public void TheTornPortraitIsPutTogetherAndGivesTheBlueGem()
	{
		Location puzzle = NewGameAt("CastleUpperHallPortraitPuzzle");
		var vc = Assert.IsType<PuzzleVC>(GC.GetTopmostLocationVC());
		Assert.False(vc.PuzzleUIEnabled);
		Click(Center(puzzle, "PartsArea"));	// the scenario lays the six pieces
		Frames(2);
		Assert.True(vc.PuzzleUIEnabled);
		Assert.False(puzzle.Entities["Back"].LocationAppearence.Performance.Enabled);

		// Always playing the topmost loose piece means no other piece covers its grips. A piece
		// that fails to place fails PlacePiece's assert, so the loop cannot spin.
		while (PortraitSlots.Any(s => !Placed(puzzle.Entities[s.Item1]))) {
			Entity piece = TopmostLoosePiece(puzzle);
			var slot = PortraitSlots.Single(s => s.Item1 == piece.ID);
			PlacePiece(puzzle, piece.ID, new Vector2(slot.Item2, slot.Item3), 0);
		}
		Assert.Equal("1", puzzle.MetaProperties["PuzzleFinished"]);
		Assert.True(Playing("REWARD_ITEM_CONGRATULATIONS_POPUP_2"));
		Assert.False(vc.PuzzleUIEnabled);
		Assert.False(puzzle.Entities["ToUpperHall"].LocationAppearence.Enabled);
		Frames(2);
		Assert.NotNull(vc.GetActiveAnimation("Solve"));
		Frames(60);
		Click(new Vector2(100, 300));	// the gem's announcer
		Frames(20);
		Assert.Contains(puzzle.Entities["Blue"], P.Inventory.Entities);
		Frames(10);	// with the gem taken the way leads back to the hall, and no more into the puzzle
		Assert.Equal("CastleUpperHallCursed", P.CurrentLocation.ID);
		Assert.False(P.Locations["CastleUpperHallCursed"].Entities["ToPortraitPuzzle"].LocationAppearence.Performance.Enabled);
	}

	[Fact]
	public void APieceSnapsOnlyNearAFreeSlotAtItsAngleAndSharedSlotsTakeOnePieceEach()
	{
		NewGameAt("CastleChapel");
		OpenCloseUp("CastleChapelPuzzle", "Window");
		Location puzzle = P.CurrentCloseUpLocation;
		Entity part04 = puzzle.Entities["Part04"];
		Click(Center(puzzle, part04.ID));	// before the missing pieces are laid, nothing is picked
		Assert.False(puzzle.Entities["Rotator"].LocationAppearence.Enabled);
		Click(Center(puzzle, "PartsArea"));	// the four missing pieces: now the pieces move
		Frames(2);
		Assert.Equal("1", puzzle.MetaProperties["AllPartsPlaced"]);

		// Part04 and Part12 share the slots "04" (568,520 at 0°) and "12" (350,209 at 90°)
		PlayPiece(puzzle, part04, new Vector2(568, 520), 0, new Vector2(21, 0));	// one pixel past the tolerance
		Assert.False(Placed(part04));
		PlayPiece(puzzle, part04, new Vector2(568, 520), 90, Vector2.zero);	// right place, wrong angle
		Assert.False(Placed(part04));
		// turned at the rotator into the slot's angle within the tolerance, it snaps exactly
		Vector2 grip = Grip(puzzle, part04);
		// The centre goes 19 px right of and below where it sits when placed: the slot min plus
		// half of a 50-px piece. That is inside the tolerance on each axis.
		Drag(grip, grip + (new Vector2(568 + 25 + 19, 520 + 25 - 19) - VisualCenter(part04)));
		// The piece was left at 90° above. One click brings it to 45°, which is still off the
		// angle; the second brings it to 0°, where it snaps.
		Click(Center(puzzle, "Rotator"));
		Assert.False(Placed(part04));
		Click(Center(puzzle, "Rotator"));
		Assert.True(Placed(part04));
		Assert.Equal(0f, part04.LocationAppearence.Rotation);
		Assert.Equal(new Vector2(568, 520), part04.LocationAppearence.Bounds.Min);
		Assert.True(Playing("InsertPlaque"));

		Entity part12 = puzzle.Entities["Part12"];
		PlayPiece(puzzle, part12, new Vector2(568, 520), 0, Vector2.zero);	// the slot is taken
		Assert.False(Placed(part12));
		PlacePiece(puzzle, "Part12", new Vector2(350, 209), 90);
	}

	/// <summary>
	/// Each entry is the piece id, the slot's min x and y, and the slot's angle in degrees.
	/// </summary>
	static readonly (string, float, float, float)[] ChapelSlots = {
		("Part01", 664, 409, 0), ("Part06", 448, 544, 0), ("Part08", 409, 204, 0), ("Part13", 474, 263, 135),
		("Part02", 604, 521, 315), ("Part03", 568, 484, 0), ("Part09", 350, 468, 270), ("Part10", 470, 225, 90),
		("Part04", 568, 520, 0), ("Part12", 350, 209, 90), ("Part05", 512, 547, 225), ("Part11", 512, 460, 0),
		("Part07", 508, 544, 0), ("Part14", 351, 410, 0) };

	[Fact]
	public void TheChapelWindowIsGlazedAndTheCloseUpCloses()
	{
		NewGameAt("CastleChapel");
		OpenCloseUp("CastleChapelPuzzle", "Window");
		Location puzzle = P.CurrentCloseUpLocation;
		var vc = Assert.IsType<CloseupPuzzleVC>(GC.GetTopmostLocationVC());
		Click(Center(puzzle, "PartsArea"));
		Frames(2);
		Assert.True(vc.PuzzleUIEnabled);

		while (ChapelSlots.Any(s => !Placed(puzzle.Entities[s.Item1]))) {
			Entity piece = TopmostLoosePiece(puzzle);
			var slot = ChapelSlots.Single(s => s.Item1 == piece.ID);
			PlacePiece(puzzle, piece.ID, new Vector2(slot.Item2, slot.Item3), slot.Item4);
		}
		Frames(5);
		Assert.Equal("1", puzzle.MetaProperties["PuzzleFinished"]);
		Assert.Null(P.CurrentCloseUpLocation);
		Assert.Equal("CastleChapel", GC.GetTopmostLocationVC().Location.ID);
		Assert.False(P.Locations["CastleChapel"].Entities["Window"].LocationAppearence.Performance.Enabled);
	}

	static readonly (string, float, float)[] LetterSlots = {
		("Part01", 338, 499), ("Part03", 545, 554), ("Part04", 344, 355), ("Part05", 413, 412), ("Part06", 538, 421),
		("Part07", 616, 419), ("Part09", 518, 328), ("Part10", 438, 248), ("Part11", 375, 143), ("Part12", 511, 157),
		("Part13", 608, 171), ("Part14", 632, 193) };

	[Fact]
	public void TheBeastsLetterIsPutTogetherAndOpensTheTavernBox()
	{
		Location puzzle = NewGameAt("CastleBeastChamberPuzzle");
		Click(Center(puzzle, "PartsArea"));
		Frames(2);
		Assert.False(puzzle.Entities["ToBeastChamber"].LocationAppearence.Performance.Enabled);

		while (LetterSlots.Any(s => !Placed(puzzle.Entities[s.Item1]))) {
			Entity piece = TopmostLoosePiece(puzzle);
			var slot = LetterSlots.Single(s => s.Item1 == piece.ID);
			PlacePiece(puzzle, piece.ID, new Vector2(slot.Item2, slot.Item3), 0);
		}
		Assert.Equal("1", puzzle.MetaProperties["PuzzleFinished"]);
		Assert.Equal("1", P.Locations["TownTavernBackRoomPuzzle"].MetaProperties["PuzzleEnabled"]);
		Assert.True(Playing("REWARD_ITEM_CONGRATULATIONS_POPUP_2"));
		Frames(60);
		Assert.Contains("Entry32", P.JournalEntries);
		Assert.True(puzzle.Entities["Block"].LocationAppearence.Enabled);
		Click(Center(puzzle, "Block"));	// the way out
		Frames(5);
		Assert.Equal("CastleBeastChamber", P.CurrentLocation.ID);
	}

	[Fact]
	public void APiecePuzzleSavedHalfwayLoadsWithItsPiecesAndTakenSlots()
	{
		NewGameAt("CastleChapel");
		OpenCloseUp("CastleChapelPuzzle", "Window");
		Location puzzle = P.CurrentCloseUpLocation;
		Click(Center(puzzle, "PartsArea"));
		Frames(2);
		PlacePiece(puzzle, "Part04", new Vector2(568, 520), 0);
		Entity part12 = puzzle.Entities["Part12"];
		(Vector2, float) loose = (part12.LocationAppearence.Bounds.Min, part12.LocationAppearence.Rotation);

		P.Save();
		Assert.True(ContinueSavedGame());

		puzzle = P.CurrentCloseUpLocation;
		Assert.Equal("CastleChapelPuzzle", puzzle.ID);
		Assert.True(Assert.IsType<CloseupPuzzleVC>(GC.GetTopmostLocationVC()).PuzzleUIEnabled);
		Assert.True(Placed(puzzle.Entities["Part04"]));
		Assert.Equal(new Vector2(568, 520), puzzle.Entities["Part04"].LocationAppearence.Bounds.Min);
		part12 = puzzle.Entities["Part12"];
		Assert.Equal(loose, (part12.LocationAppearence.Bounds.Min, part12.LocationAppearence.Rotation));

		// The taken slot must come back from the save too, not just the placed piece.
		PlayPiece(puzzle, part12, new Vector2(568, 520), 0, Vector2.zero);	// the slot stays taken
		Assert.False(Placed(part12));
		PlacePiece(puzzle, "Part12", new Vector2(350, 209), 90);
	}

	static void TakeInventoryItem(int number)
	{
		Move(new Vector2(300, 15));
		Frames(30);
		// {0:00} pads the number, so item 2 is looked up as "InvArea/Inv/Obj02".
		Vector2 center = GC.hud.GetWidgetByPath(string.Format("InvArea/Inv/Obj{0:00}", number)).WorldBoundsStatic.Center;
		Click(center);
	}

	[Fact]
	public void TheRoseStemsOpenTheUpperHallDoors()
	{
		Location lane = NewGameAt("CastleLane");
		Click(Center(lane, "Rose"));
		Frames(20);
		Click(new Vector2(100, 100));	// the rose's announcer
		Frames(20);
		P.GoToLocation("CastleMainHallTop");
		Frames(2);
		OpenCloseUp("CastleUpperHallDoorPuzzle", "ToDoorPuzzle");
		Location puzzle = P.CurrentCloseUpLocation;
		var vc = Assert.IsType<CloseupPuzzleVC>(GC.GetTopmostLocationVC());
		Click(Center(puzzle, "Segment02W"));	// without the rose the stems do not move
		Assert.True(puzzle.Entities["Segment02W"].LocationAppearence.Enabled);
		Assert.False(vc.PuzzleUIEnabled);

		TakeInventoryItem(2);
		Assert.Equal(lane.Entities["Rose"], P.Cursor);
		Click(Center(puzzle, "RoseArea"));
		Frames(2);
		Assert.True(vc.PuzzleUIEnabled);

		foreach (string segment in new[] { "02W", "12N", "23W", "33E" })
			Click(Center(puzzle, "Segment" + segment));
		string[] first = { "02N", "12E", "23N", "33W" };
		Assert.All(first, id => Assert.True(puzzle.Entities["Segment" + id].LocationAppearence.Enabled, id));
		Assert.False(puzzle.Entities["Segment21W"].LocationAppearence.Enabled);
		Click(Center(puzzle, "Segment32N"));
		Frames(10);

		Assert.True(puzzle.Entities["Segment32E"].LocationAppearence.Enabled);
		Assert.Null(P.CurrentCloseUpLocation);
		Assert.True(P.Locations["CastleMainHall"].Entities["UpHallDoors"].LocationAppearence.Enabled);
		Assert.NotNull(GC.GetTopmostLocationVC().GetActiveAnimation("DoorsOpen"));
	}

	[Fact]
	public void SixGemsSwappedInSevenMovesOpenTheBallroom()
	{
		Location hall = NewGameAt("CastleUpperHallCursed");
		OpenCloseUp("CastleBallroomDoorPopUp", "ToBallRoomPuzzle");
		Location puzzle = P.CurrentCloseUpLocation;
		var vc = Assert.IsType<CloseupPuzzleVC>(GC.GetTopmostLocationVC());
		Click(Center(puzzle, "GemsArea"));	// the scenario sets the gems in
		Frames(2);
		Assert.True(vc.PuzzleUIEnabled);

		// These are eight gem places in a ring.
		Vector2[] slots = { new Vector2(300, 360), new Vector2(400, 460), new Vector2(500, 460), new Vector2(600, 460),
			new Vector2(700, 360), new Vector2(600, 260), new Vector2(500, 260), new Vector2(400, 260) };
		Drag(slots[1], slots[0]);
		Assert.Equal(slots[0], Center(puzzle, "Blue01"));
		Assert.Equal("Game/CastleBallroomDoorPopUp/Num06.png", puzzle.Entities["Number"].LocationAppearence.GraphicsURL);
		// With the first drag these make the seven moves. Each drag moves a gem into the place the
		// previous drag emptied: 1, 6, 3, 5, 2, 7, 0.
		foreach (var (from, to) in new[] { (6, 1), (3, 6), (5, 3), (2, 5), (7, 2), (0, 7) })
			Drag(slots[from], slots[to]);
		Frames(5);

		// Sorted by x, so the check does not depend on which red gem ended in which of the three
		// places.
		Assert.Equal(new[] { slots[1], slots[2], slots[3] }, new[] { "Red02", "Red01", "Red03" }.Select(id => Center(puzzle, id)).OrderBy(v => v.x));
		Assert.Null(P.CurrentCloseUpLocation);
		Assert.False(hall.Entities["ToBallRoomPuzzle"].LocationAppearence.Enabled);
		Assert.True(hall.Entities["DoorsOpen"].LocationAppearence.Enabled);
		Click(Center(hall, "ToBallRoom"));
		Frames(5);
		Assert.Equal("CastleBallroom", P.CurrentLocation.ID);
	}

	[Fact]
	public void CapriceInTheBallroomGoesOnToTheFinalScreen()
	{
		Location ballroom = NewGameAt("CastleBallroom");
		Application.SceneLoader = Program.BuildScene;
		Click(Center(ballroom, "Caprice"));
		Frames(10);
		Assert.Equal("CapriceCutscene", P.CurrentLocation.ID);
		Assert.True(GameController.Instance == null);
		Assert.True(OnFinalScreen());
	}

	[Fact]
	public void TheLaneIntroOpensChapterTwoWithTheSnowstormAndGoesToTheLane()
	{
		NewGameAt("IntroRoad");
		Click(new Vector2(250, 100));	// the road to the castle
		Frames(5);
		Assert.Equal("CastleLaneIntro", P.CurrentLocation.ID);
		Assert.Equal(2, P.CurrentChapter);
		Assert.False(Cutscene.IsFinished());

		// Held for one frame and then released, so the key goes down exactly once.
		Input.SetKey(KeyCode.Escape, true);
		Frames(1);
		Input.SetKey(KeyCode.Escape, false);
		Frames(10);
		Assert.True(Cutscene.IsFinished());
		Assert.Equal("CastleLane", P.CurrentLocation.ID);
		Assert.True(GC.hud.ControlsContainer.Active);	// the travel brings the interface back

		GoTo("IntroRoad");	// once played, the way leads on to the lane
		Click(new Vector2(250, 100));
		Frames(5);
		Assert.Equal("CastleLane", P.CurrentLocation.ID);
	}
}
