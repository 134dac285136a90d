/*
 * Drives the game's Player model through the player's main paths: a new game, saving and then
 * continuing by reading profiles back, broken or interrupted saves, creating and deleting
 * profiles, hidden-object and fragment objectives inside continued games, serialization of fields
 * and flow channels, and inventory events with entity groups. The tests share the static
 * Player.currentPlayer and Map.ObjectiveToLocationMap, so the helpers that set the current player
 * put the previous one back afterwards. Each profile's data sits in a folder under
 * Paths.PersistentDataPath named by Utils.EncodeTo64 of the profile name. Folder rebuilds that
 * path so tests can check, write or damage files there. Continue repeats the game's start order:
 * LoadProfiles first, then LoadData on the chosen player.
 */
using System;
using System.IO;
using System.Linq;
using HOGFramework;
using HOGFramework.model;
using HOGFramework.model.location.objective;
using HOGFramework.model.scenario.action;
using LitJson;
using Xunit;
using PickUpReaction = HOGFramework.model.scenario.reaction.PickUp;

// The player's jobs: a new game, save and continue, profiles, hidden-object lists and FROG fragments played
// in a location of a continued game, inventory and entity groups. Each test plays a profile of its own.
public class ModelTests
{
	// JSON written with ' for "
	static JsonData J(string json)
	{
		// Every apostrophe is replaced, so these JSON strings cannot hold a literal apostrophe in
		// a value; for example {'ID':'Intro'} becomes {"ID":"Intro"}.
		return JsonMapper.ToObject(json.Replace('\'', '"'));
	}

	static string Unique(string name)
	{
		// Adds the first eight hex digits of a new GUID, so "Saver" becomes "Saver" followed by
		// eight hex characters. This keeps each test's profile folder apart from the folders of
		// other tests and earlier runs.
		return name + Guid.NewGuid().ToString("N").Substring(0, 8);
	}

	static string Folder(string name)
	{
		return Path.Combine(Paths.PersistentDataPath, Utils.EncodeTo64(name));
	}

	// As the game starts: the profiles are read, then the chosen one continues its saved game.
	static Player Continue(string name)
	{
		// LoadProfiles rebuilds Player.Players, so the player returned here is a new object rather
		// than the one that saved. SaveThenContinueRestoresTheGame relies on this with NotSame.
		Player.LoadProfiles();
		var player = Player.Players[name];
		// A false result means the saved game could not be read; the tests that continue a good
		// save require it to succeed.
		Assert.True(player.LoadData());
		return player;
	}

	// Makes the player the current one (the game's code reads Player.currentPlayer) until disposed.
	sealed class Current : IDisposable
	{
		/// <summary>
		/// The field initializer runs before the constructor body, so this captures the player that
		/// was current before the swap, and Dispose restores exactly that one.
		/// </summary>
		readonly Player previous = Player.currentPlayer;

		public Current(Player player)
		{
			Player.currentPlayer = player;
		}

		public void Dispose()
		{
			Player.currentPlayer = previous;
		}
	}

	static void PickUp(Entity entity)
	{
		// Goes through Player.currentPlayer, so a Current scope for the same player must be
		// active. The three steps leave the entity in the inventory, counted as picked up once
		// more, and absent from its location's EntitiesInLocation.
		Player.currentPlayer.Inventory.Add(entity);
		entity.PickupCount++;
		entity.Location.ExtractEntity(entity);
	}

	[Fact]
	public void NewGameStartsAtIntroWithTheGameData()
	{
		// This objective is loaded into the static map before the new game; the last assertion
		// expects LoadBlank to have removed it.
		Map.LoadFromJson(J("{'Objectives':[{'ID':'LastGame','Location':'Intro'}]}"));
		var player = new Player();
		player.LoadBlank(Unique("New"));

		Assert.Same(player.Locations["Intro"], player.CurrentLocation);
		Assert.True(player.Locations.ContainsKey("IntroRoad"));
		foreach (var id in player.GetLocationsList()) {
			var location = player.Locations[id];
			Assert.NotNull(location.LocationScript);
			// At the start of a game no entity has been extracted, so each location still shows
			// all of its entities.
			Assert.Equal(location.Entities.Count, location.EntitiesInLocation.Count);
		}
		var key = player.Locations["Intro"].Entities["Key"];
		// The shipped scenario must answer a mouse-down on the key with a PickUp reaction, first
		// in the list, for that same key.
		var reaction = Assert.IsType<PickUpReaction>(player.Scenario.GetReaction(new MouseDown(key))[0]);
		Assert.Same(key, reaction.Entity);
		Assert.True(player.Tutorial.Active);
		Assert.False(Map.ObjectiveToLocationMap.ContainsKey("LastGame"));
		// The three default volumes are compared as one array, so a mismatch shows all three
		// values at once.
		Assert.Equal(new[] { 0.5f, 0.5f, 0.75f }, new[] { player.MusicVolume, player.SoundVolume, player.DialogueVolume });
	}

	[Fact]
	public void SaveThenContinueRestoresTheGame()
	{
		var name = Unique("Saver");
		var player = Player.CreateNewPlayer(name, Player.DifficultyMode.Challenge);
		using (new Current(player)) {
			PickUp(player.Locations["Intro"].Entities["Key"]);
			player.Locations["Intro"].MetaProperties["Door"] = "Open";
			player.AddJournalEntry("Road#1");
			player.AddNewObjective("Tower", "$Find the tower$", true);
			player.CompleteObjective("Tower");
			player.AddMapLocationReplacement("Intro", "IntroRoad", false);
			Map.ObjectiveToLocationMap["Tower"] = "IntroRoad";
			// The tutorial has two items. Closing the first makes ClickOnMap the next item, and
			// the continued game must report that same item as next.
			player.Tutorial.LoadFromJson(J("{'Items':[{'Action':{'Type':'MouseDown','Entity':'Intro.Key'}},{'Action':{'Type':'ClickOnMap'}}]}"),
				player.Locations);
			player.Tutorial.GetNextItem().Closed = true;
			player.Tutorial.Active = false;
			player.Scenario.LoadFromJson(J(
				"{'Items':[{'Action':{'Type':'MouseDown','Entity':'IntroRoad.Signpost'},'Reactions':[{'Type':'Think','Thought':'Saved'}]}]}"),
				player.Locations);
			player.MusicVolume = 0.3f;
			player.CurrentChapter = 2;
			// The order sets IntroRoad as the current location and then Intro as the close-up over
			// it; after continuing, both must come back in these roles.
			player.GoToLocation("IntroRoad");
			player.CloseUpLocation("Intro");
			player.Save();
		}
		// Clearing the static map before continuing proves that the Tower entry is restored from
		// the save and not left over in memory.
		Map.ObjectiveToLocationMap.Clear();

		var continued = Continue(name);
		Assert.NotSame(player, continued);
		Assert.Same(continued.Locations["IntroRoad"], continued.CurrentLocation);
		Assert.Same(continued.Locations["Intro"], continued.CurrentCloseUpLocation);
		var key = continued.Locations["Intro"].Entities["Key"];
		// The inventory must hold the very entity object of the continued location, so saved
		// references resolve back into the loaded locations.
		Assert.Same(key, Assert.Single(continued.Inventory.Entities));
		Assert.Equal(1, key.PickupCount);
		Assert.False(continued.Locations["Intro"].EntitiesInLocation.Contains(key));
		Assert.Equal("Open", continued.Locations["Intro"].MetaProperties["Door"]);
		Assert.Equal(new[] { "Road#1" }, continued.JournalEntries.ToArray());
		var objective = Assert.Single(continued.Objectives);
		Assert.Equal(("Tower", "$Find the tower$", PlayerObjective.ObjectiveState.Completed), (objective.ID, objective.Text, objective.State));
		Assert.Equal("IntroRoad", continued.GetMapLocationReplacement("Intro"));
		Assert.Equal("IntroRoad", Map.ObjectiveToLocationMap["Tower"]);
		Assert.False(continued.Tutorial.Active);
		Assert.IsType<ClickOnMap>(continued.Tutorial.GetNextItem().Action);
		var item = Assert.Single(continued.Scenario.Items);
		Assert.Same(continued.Locations["IntroRoad"].Entities["Signpost"], ((MouseDown)item.Action).Entity);
		Assert.Equal(0.3f, continued.MusicVolume);
		Assert.Equal(2, continued.CurrentChapter);
		Assert.Equal(Player.DifficultyMode.Challenge, continued.Difficulty);

		// a location loaded again from its save holds what it saved, once
		var intro = continued.Locations["Intro"];
		intro.LoadDataFromJson(intro.SaveToJson(), false);
		Assert.Equal("Open", intro.MetaProperties["Door"]);
		// Reading a location's own save into it again must not add the key back or duplicate
		// anything: the count stays exactly one below all entities.
		Assert.Equal(intro.Entities.Count - 1, intro.EntitiesInLocation.Count);	// all but the key
	}

	[Fact]
	public void ABrokenOrInterruptedSaveStartsANewGameWithNothingOfTheOld()
	{
		var name = Unique("Broken");
		var player = Player.CreateNewPlayer(name, Player.DifficultyMode.Casual);
		using (new Current(player)) {
			PickUp(player.Locations["Intro"].Entities["Key"]);
			player.AddJournalEntry("Road#1");
			player.AddNewObjective("Tower", "$Find the tower$", true);
			player.GoToLocation("IntroRoad");
			player.CloseUpLocation("Intro");
			player.Save();
		}
		// the last file read is unreadable: what was read before it must not stay
		File.WriteAllText(Path.Combine(Folder(name), "MapLocationReplacements"), "[ broken");
		Player.LoadProfiles();
		var continued = Player.Players[name];
		Assert.False(continued.LoadData());
		// Every check matches a fresh game: Intro, no close-up, and an empty inventory, journal
		// and objectives. Nothing read before the broken file survives.
		Assert.Same(continued.Locations["Intro"], continued.CurrentLocation);
		Assert.Null(continued.CurrentCloseUpLocation);
		Assert.Empty(continued.Inventory.Entities);
		Assert.Empty(continued.JournalEntries);
		Assert.Empty(continued.Objectives);

		using (new Current(player)) {
			player.GoToLocation("IntroRoad");
		}
		// an exit that does not say its cursor's direction
		File.WriteAllText(Path.Combine(Folder(name), "Gate.loc"), J(@"{'ID':'Gate','EntitiesInLocation':['Door'],
			'Entities':[{'ID':'Door','LocationAppearence':{'Performance':{'InputBehaviours':[{'Type':'Exit'}]}}}]}").ToJson());
		Player.LoadProfiles();
		Assert.False(Player.Players[name].LoadData());

		// A SaveInProgress marker in the folder must also make LoadData return false, with the
		// player starting at Intro.
		File.WriteAllText(Path.Combine(Folder(name), "SaveInProgress"), "SaveInProgress");
		Player.LoadProfiles();
		continued = Player.Players[name];
		Assert.False(continued.LoadData());
		Assert.Same(continued.Locations["Intro"], continued.CurrentLocation);
	}

	[Fact]
	public void ProfilesAreCreatedDeletedAndRecreated()
	{
		// "???" encodes to "Pz8/": the folder name must not take the '/' of Base64
		var name = Unique("???");
		Player.CreateNewPlayer(name, Player.DifficultyMode.Challenge);
		Assert.True(File.Exists(Path.Combine(Folder(name), "Profile")));
		Player.LoadProfiles();
		Assert.Equal(Player.DifficultyMode.Challenge, Player.Players[name].Difficulty);

		// Deleting a profile removes its folder and its entry in Player.Players.
		Player.DeletePlayer(Player.Players[name]);
		Assert.False(Directory.Exists(Folder(name)));
		Assert.False(Player.Players.ContainsKey(name));

		name = Unique("Again");
		var player = Player.CreateNewPlayer(name, Player.DifficultyMode.Challenge);
		using (new Current(player)) {
			player.MusicVolume = 0.2f;
			player.AddJournalEntry("Road#1");
			player.GoToLocation("IntroRoad");
			// The recreated current player keeps the name, music volume and difficulty but not the
			// journal. Continuing afterwards also starts at Intro with an empty journal.
			Player.RecreateCurrentPlayer();
			var recreated = Player.currentPlayer;
			Assert.NotSame(player, recreated);
			Assert.Equal((name, 0.2f, Player.DifficultyMode.Challenge), (recreated.Name, recreated.MusicVolume, recreated.Difficulty));
			Assert.Empty(recreated.JournalEntries);
			var continued = Continue(name);
			Assert.Equal("Intro", continued.CurrentLocation.ID);
			Assert.Empty(continued.JournalEntries);
		}
	}

	[Fact]
	public void ACorruptProfileIsReplacedByANewOne()
	{
		Player.LoadProfiles();
		// Profile names are recorded before the bad folders are made, so the replacement profiles
		// can be picked out afterwards by difference.
		var before = Player.Players.Keys.ToArray();
		// A "%%" prefix gives a folder name that is not Base64.
		var notBase64 = Path.Combine(Paths.PersistentDataPath, "%%" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(notBase64);
		var broken = Folder(Unique("Broken"));
		Directory.CreateDirectory(broken);
		File.WriteAllText(Path.Combine(broken, "Profile"), "{ not json");

		// LoadProfiles returns false after meeting the two bad folders. It is expected to delete
		// both and create one new profile per bad folder, with a name starting "Player" and a
		// folder of its own. The test deletes those profiles so they do not build up over later
		// runs.
		Assert.False(Player.LoadProfiles());
		Assert.False(Directory.Exists(notBase64));
		Assert.False(Directory.Exists(broken));
		var replacements = Player.Players.Keys.Except(before).ToArray();
		Assert.Equal(2, replacements.Length);
		foreach (var name in replacements) {
			Assert.StartsWith("Player", name);
			Assert.True(Directory.Exists(Folder(name)));
			Player.DeletePlayer(Player.Players[name]);
		}
	}

	// A location with objectives written into a saved game, which is then continued and entered.
	static Location Enter(string locationJson, out Player player)
	{
		var name = Unique("Hog");
		Player.CreateNewPlayer(name, Player.DifficultyMode.Casual);
		var location = J(locationJson);
		// The location is written as "<ID>.loc" into the profile folder, so continuing reads it as
		// part of the saved game.
		File.WriteAllText(Path.Combine(Folder(name), location["ID"] + ".loc"), location.ToJson());
		player = Continue(name);
		// Set without being restored, so callers keep the previous player and restore it in a
		// finally block.
		Player.currentPlayer = player;
		player.GoToLocation(location["ID"].ToString());
		return player.CurrentLocation;
	}

	static string[] Page(EntityListObjective list)
	{
		// IDs are sorted so a page compares by content, whatever order the list holds its items
		// in.
		return list.CurrentPage.Select(item => item.ID).OrderBy(id => id).ToArray();
	}

	static void AssertPicksUp(Entity entity, HOGFramework.model.location.Objective objective)
	{
		// Requires exactly one reaction, a PickUp of the clicked entity itself.
		Assert.Same(entity, Assert.IsType<PickUpReaction>(Assert.Single(objective.GetReaction(new MouseDown(entity)))).Entity);
	}

	/// <summary>
	/// List's first page holds a and b with capacity 2; its second page names d and then STOP with
	/// capacity 3. Rest puts x, y and z on entities A, C and E.
	/// </summary>
	const string HiddenObjects = @"{'ID':'HogRoom','EntitiesInLocation':['A','B','C','D','E','Box'],
		'Entities':[{'ID':'A','LocationAppearence':{'Performance':{}}},{'ID':'B','LocationAppearence':{'Performance':{}}},
			{'ID':'C','LocationAppearence':{'Performance':{}}},{'ID':'D','LocationAppearence':{'Performance':{}}},
			{'ID':'E','LocationAppearence':{'Performance':{}}},{'ID':'Box','LocationAppearence':{}}],
		'Objectives':[
			{'Type':'EntityList','Name':'List','Items':[{'ID':'a','Entities':['A']},{'ID':'b','Entities':['B'],'HiddenBy':'Box'},
				{'ID':'c','Entities':['C']},{'ID':'d','Entities':['D']},{'ID':'e','Entities':['E']}],
			 'PagingConfiguration':[{'PageCapacity':2,'Items':['a','b']},{'PageCapacity':3,'Items':['d','STOP']}]},
			{'Type':'EntityList','Name':'Rest','Items':[{'ID':'x','Entities':['A']},{'ID':'y','Entities':['C']},{'ID':'z','Entities':['E']}],
			 'PagingConfiguration':[{'PageCapacity':3,'Items':[]}]}]}";

	[Fact]
	public void HiddenObjectListGoesPageByPageToItsEnd()
	{
		var previous = Player.currentPlayer;
		try {
			Player player;
			var location = Enter(HiddenObjects, out player);
			var list = (EntityListObjective)location.CurrentObjective;
			Assert.Equal(new[] { "a", "b" }, Page(list));
			AssertPicksUp(location.Entities["A"], list);
			Assert.Empty(list.GetReaction(new MouseDown(location.Entities["B"]))); // under the box
			Assert.Empty(list.GetReaction(new MouseDown(location.Entities["D"]))); // on the next page
			// Once the box's appearance is disabled it no longer hides B, so B becomes pickable on
			// the current page.
			location.Entities["Box"].LocationAppearence.Enabled = false;
			AssertPicksUp(location.Entities["B"], list);

			list.NextPage();
			var page = Page(list);
			Assert.Equal(new[] { "d" }, page); // "STOP" ends the page with its fixed items, before its capacity

			// Saving in the middle of the list and continuing must restore the same page.
			player.Save();
			player = Continue(player.Name);
			Player.currentPlayer = player;
			location = player.CurrentLocation;
			list = (EntityListObjective)location.CurrentObjective;
			Assert.Equal(page, Page(list));
			// Turning past the last page leaves the location without a current objective, and this
			// state survives another save and continue.
			list.NextPage();
			Assert.Null(location.CurrentObjective);
			player.Save();
			player = Continue(player.Name);
			Player.currentPlayer = player;
			location = player.CurrentLocation;
			Assert.Null(location.CurrentObjective); // no list until the game sets one

			// the other list shows only what the first one left out
			location.SetCurrentObjective("Rest");
			var rest = (EntityListObjective)location.CurrentObjective;
			// A was picked up for item a, so x, which shares entity A, is left out, and only y (on
			// C) and z (on E) remain.
			Assert.Equal(new[] { "y", "z" }, Page(rest));
		} finally {
			Player.currentPlayer = previous;
		}
	}

	const string Fragments = @"{'ID':'FrogRoom','EntitiesInLocation':['Whole','F1','F2'],
		'Entities':[{'ID':'Whole'},{'ID':'F1'},{'ID':'F2'}],
		'Objectives':[{'Type':'FROG','Name':'Frog','Entity':'Whole','UIURL':'UI/Frog','Fragments':[{'FragmentID':'1','Entities':['F1']},{'Entities':['F2']}]}]}";

	[Fact]
	public void FragmentsArePickedUpAndHintedUntilNoneIsLeft()
	{
		var previous = Player.currentPlayer;
		try {
			Player player;
			var location = Enter(Fragments, out player);
			var frog = (FROGObjective)location.CurrentObjective;
			AssertPicksUp(location.Entities["F1"], frog);
			// Once F1 counts as picked up, the objective gives no reaction to a click on it.
			location.Entities["F1"].PickupCount++;
			Assert.Empty(frog.GetReaction(new MouseDown(location.Entities["F1"])));

			player.Save();
			player = Continue(player.Name);
			location = player.Locations["FrogRoom"];
			location.SetCurrentObjective("");
			location.SetCurrentObjective("Frog");
			frog = Assert.IsType<FROGObjective>(location.CurrentObjective);
			// Both fragments stay in the objective after continuing, including the one already
			// picked up.
			Assert.Equal(2, frog.Fragments.Count);
			var hint = frog.GetHint();
			Assert.Equal("$Pick this up$", hint.Message);
			// F1 is already picked up, so the hint points at F2 alone. After F2 is picked up,
			// nothing is left and GetHint returns null.
			Assert.Same(location.Entities["F2"], ((Hint.EntityPosition)Assert.Single(hint.Positions)).Entity);
			location.Entities["F2"].PickupCount++;
			Assert.Null(frog.GetHint());
		} finally {
			Player.currentPlayer = previous;
		}
	}

	[Fact]
	public void SerializedFieldsAndFlowChannelsLoadBackIntoTheirObjects()
	{
		// [SerializeField] fields, private ones and those of the base classes, hold primitive values
		var saved = new UnityEngine.GameObject("Saved").AddComponent<CheckBox>();
		saved.Checked = true;
		object loaded = new UnityEngine.GameObject("Loaded").AddComponent<CheckBox>();
		// The state is serialized from one component and loaded into a different component of the
		// same type, so the value can only come from the serialized data.
		Utils.Load(Utils.Serialize(saved), ref loaded);
		Assert.True(((CheckBox)loaded).Checked);

		var player = new Player();
		player.LoadBlank(Unique("Fields"));
		Location hall = player.Locations["Hall"];
		var channel = new FlowChannel(hall);
		channel.Enqueue(new AddJournalEntryState(hall, "Ghost", true));
		object loadedChannel = new FlowChannel(hall);
		Utils.Load(Utils.Serialize(channel), ref loadedChannel);
		// The round trip is judged by comparing the SaveToJson text of the original channel and
		// the loaded one, including the enqueued journal state.
		Assert.Equal(channel.SaveToJson().ToJson(), ((FlowChannel)loadedChannel).SaveToJson().ToJson());
	}

	[Fact]
	public void InventoryReportsItsChangesAndEntityGroupsGiveTheOtherMembers()
	{
		var player = new Player();
		player.LoadBlank(Unique("Groups"));
		Entity key = player.Locations["Intro"].Entities["Key"], road = player.Locations["Intro"].Entities["ToRoad"],
			signpost = player.Locations["IntroRoad"].Entities["Signpost"];
		player.AddToInventory(road);	// before the inventory is first read
		player.RemoveFromInventory(road);
		Assert.Empty(player.Inventory.Entities);
		var events = new System.Collections.Generic.List<string>();
		// The expected strings show that an entity's string form is "Location.ID".
		player.Inventory.EntityAdded = entity => events.Add("+" + entity);
		player.Inventory.EntityRemoved = entity => events.Add("-" + entity);
		player.Inventory.Add(key);
		player.Inventory.Add(signpost);
		player.Inventory.Remove(key);
		Assert.Equal(new[] { "+Intro.Key", "+IntroRoad.Signpost", "-Intro.Key" }, events);

		player.EntityGroups.LoadFromJson(J(
			"{'Groups':[['Intro.Key','IntroRoad.Signpost']],'Alternatives':[['Intro.Key','Intro.ToRoad','IntroRoad.Signpost']]}"),
			player.Locations);
		// GetGroup returns the other members of the key's group, without the key itself.
		Assert.Equal(new[] { signpost }, player.EntityGroups.GetGroup(key).ToArray());
		// GetAlternatives for the road returns the other two members of its alternatives set.
		Assert.Equal(new[] { key, signpost }, player.EntityGroups.GetAlternatives(road).ToArray());
		// The road is in no group, so the answer is null rather than an empty sequence.
		Assert.Null(player.EntityGroups.GetGroup(road));
	}
}
