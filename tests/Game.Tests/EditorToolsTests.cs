using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using HOGFramework.model;
using UnityEngine;
using Xunit;

// The editor tools, run as the host plays the editor (Program.RunMenuItem: a menu path, or a static method's
// name) in a small Unity project folder the test makes: the game data of two locations, Intro and Crypt,
// with the files each tool should and should not take. The player is loaded from that folder.
public class EditorToolsTests
{
	/// <summary>
	/// Creates the missing folders first, so any nested path can be written.
	/// </summary>
	static void Write(string project, string path, string text)
	{
		string file = Path.Combine(project, path);
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllText(file, text);
	}

	static string MakeProject()
	{
		// A fresh folder under the temp path for each call, so two tests never share a project.
		string p = Path.Combine(Path.GetTempPath(), "editor-tools-" + Guid.NewGuid().ToString("N"));
		const string R = "Assets/Resources/";
		// The locations whose own files the second-hour extractor moves: Crypt only.
		Write(p, "SecondHourLocations.txt", "Crypt\n");
		Write(p, R + "Game/Locations.txt", "Game/Intro.loc\nGame/Crypt.loc\n");
		Write(p, R + "Game/Intro.loc.txt", @"{""ID"": ""Intro"", ""Caption"": ""Gate"", ""Entities"": [
			{""ID"": ""Lamp"", ""Caption"": ""$Lamp$"", ""LocationAppearence"": {""GfxURL"": ""Game/Crypt/Shared.png""}}]}");
		Write(p, R + "Game/Crypt.loc.txt", @"{""ID"": ""Crypt"", ""Caption"": ""Crypt"", ""LoopedSfxURL"": ""Game/Crypt/Wind.ogg"", ""Entities"": [
			{""ID"": ""Skull"", ""LocationAppearence"": {""GfxURL"": ""Game/Crypt/Skull.png"",
				""Performance"": {""InputBehaviours"": [{""Type"": ""Pickable"", ""GfxURL"": ""Game/Crypt/Skull Picked.png""}]}},
				""InventoryAppearence"": {""GfxURL"": ""Game/Crypt/SkullInv.png""}},
			{""ID"": ""Candle"", ""LocationAppearence"": {""GfxURL"": ""Game/Crypt/Candle.ani""}},
			{""ID"": ""Bone"", ""Caption"": ""Old bone"", ""LocationAppearence"": {""GfxURL"": ""UI/Bone.png""}},
			{""ID"": ""Bat"", ""LocationAppearence"": {""GfxURL"": ""GameExtra/Bat.png""}}]}");
		Write(p, R + "Game/Scenario.txt", @"{""Items"": [
			{""Action"": {""Type"": ""MouseDown"", ""Entity"": ""Crypt.Skull""},
				""Condition"": {""Type"": ""PickedUp"", ""Entity"": ""Intro.Lamp"", ""FailReactions"": [{""Type"": ""Think"", ""Thought"": ""Too dark.""}]},
				""Reactions"": [{""Type"": ""PlaySound"", ""ID"": ""Creak"", ""URL"": ""Game/Crypt/Creak.ogg""},
					{""Type"": ""Speech"", ""Text"": ""Who goes there?""}, {""Type"": ""AddObjective"", ""ID"": ""Bones"", ""Text"": ""Find the bones.""}]},
			{""Action"": {""Type"": ""MouseDown"", ""Entity"": ""Intro.Lamp""},
				""Reactions"": [{""Type"": ""PlaySound"", ""ID"": ""Bell"", ""URL"": ""Game/Crypt/Bell.ogg""},
					{""Type"": ""SetSounds"", ""Location"": ""Crypt"", ""MusicURL"": ""Game/Crypt/Theme.ogg""},
					{""Type"": ""Think"", ""Thought"": ""The crypt is cold.""}]}]}");
		Write(p, R + "Game/Tutorial.txt", @"{""Active"": false, ""Items"": []}");
		Write(p, R + "Game/ObjectivesLocations.txt", @"{""Objectives"": []}");
		Write(p, R + "Game/EntityGroups.txt", @"{""Groups"": [], ""Alternatives"": []}");
		Write(p, R + "Game/Crypt/Candle.ani", @"{""Channel"": [
			{""ClassId"": ""LivePicture"", ""GfxURL"": {""0"": ""Game/Crypt/Flame.png""}},
			{""ClassId"": ""LiveAudio"", ""AudioURL"": {""0"": ""Game/Crypt/Crackle.ogg""}},
			{""ClassId"": ""LiveText"", ""Data"": {""0"": ""Light%20me"", ""1"": "" ""}}]}");
		Write(p, R + "Game/Crypt.locani", @"{""Channel"": {""ClassId"": ""LiveText"", ""Data"": {""0"": ""Burn""}}}");
		Write(p, R + "UI/Crypt.wgt", @"{""ClassName"": ""TGPicture"", ""Name"": ""Crypt"", ""GfxURL"": ""Game/Crypt/Icon.png"", ""Widget"": [
			{""ClassName"": ""TGLabel"", ""Name"": ""Label"", ""Text"": {""Text"": ""Crypt%20door""}},
			{""ClassName"": ""TGEditBox"", ""Name"": ""Edit"", ""Text"": ""Your name""}]}");
		Write(p, R + "Game/Crypt.srt.txt", "1\n00:00:00,000 --> 00:00:02,000\nDust falls.\n");
		foreach (string file in new[] { "Skull.png", "Skull Picked.png", "SkullInv.png", "Flame.png", "Crackle.ogg", "Wind.ogg",
			"Creak.ogg", "Theme.ogg", "Shared.png", "Unused.png", "Icon.png", "Bell.ogg" })
			Write(p, R + "Game/Crypt/" + file, "data");
		Write(p, R + "UI/Bone.png", "data");
		Write(p, R + "GameExtra/Bat.png", "data");
		// "$Costs 5$$$" must come out as "Costs 5$", and "plain" has no $ marks, so it is not a
		// text.
		Write(p, "Assets/Game/Riddle.cs", "class Riddle { string a = \"$Pull the lever$\", b = \"$Costs 5$$$\", c = \"plain\"; }");
		Write(p, "Assets/Scripts/Model/location/objective/EntityListObjective.cs", "class E { string a = \"$Take a look here$\"; }");
		Write(p, "Assets/Scripts/Model/location/objective/FROGObjective.cs", "class F { }");
		Write(p, "H-o-G---The-Secret-of-the-Old-Tower/scripts/model/Scenario.cs", "class S { string a = \"$I should go there$\"; }");
		Write(p, "Assets/UI/MainMenu.cs", "class M { string a = \"$New game$\", b = \"$Pull the lever$\"; }");
		// Assets/Other is outside the folders the text extractor reads, so its text must not be
		// listed.
		Write(p, "Assets/Other/Note.cs", "class N { string a = \"$Not a game text$\"; }");
		return p;
	}

	// Runs the menu item in the project with the player loaded from it; then gives the game back its own.
	static void RunInProject(string project, string menu)
	{
		// Both are restored in finally, since a tool may change the current directory.
		string directory = Directory.GetCurrentDirectory(), dataPath = Application.dataPath;
		try {
			Application.dataPath = Path.Combine(project, "Assets");
			// The player is recreated after dataPath changes, so it loads the project's data
			// instead of the game's.
			Player.RecreateCurrentPlayer();
			Assert.True(Program.RunMenuItem(menu, project));
		} finally {
			Directory.SetCurrentDirectory(directory);
			Application.dataPath = dataPath;
			Player.RecreateCurrentPlayer();
		}
	}

	[Fact]
	public void TheSecondHourExtractorMovesWhatOnlyTheListedLocationsUse()
	{
		string project = MakeProject();
		try {
			// A file outside Game/ whose path starts with it must not make the extractor walk up forever.
			Assert.True(Task.Run(() => RunInProject(project, "HOG/Second Hour/Extract")).Wait(TimeSpan.FromMinutes(1)));

			// Used only by Crypt (directly, through its animation, or by the scenario) and in Game/Crypt/: moved.
			var expected = new[] { "Skull.png", "Skull\\ Picked.png", "SkullInv.png", "Flame.png", "Crackle.ogg", "Wind.ogg",
				"Creak.ogg", "Theme.ogg" }
				.SelectMany(f => new[] { f, f + ".meta" })
				.Select(f => string.Format("git mv Assets/Resources/Game/Crypt/{0} Assets/Bundles/Generic.2/Game/Crypt/{0}", f));
			// Not moved: Shared.png (Intro uses it), Unused.png (no user), Icon.png (a widget uses it), Bell.ogg (played
			// in Intro), UI/Bone.png and GameExtra/Bat.png (outside Crypt's folder).
			Assert.Equal(expected.Order(), File.ReadAllLines(Path.Combine(project, "SecondHour.txt")).Order());
			// The extractor also makes the target folder the git mv lines move into.
			Assert.True(Directory.Exists(Path.Combine(project, "Assets/Bundles/Generic.2/Game/Crypt")));
		} finally {
			// Deleted even when an assertion fails, so temp projects do not pile up.
			Directory.Delete(project, true);
		}
	}

	[Fact]
	public void TheTextExtractorListsTheTextsOfCodeDataAndSubtitles()
	{
		string project = MakeProject();
		try {
			RunInProject(project, "Utilities.TextExtractor.TextExtractor.Extract");

			// The file is named .csv but is read as XML, with one Item element per text.
			var items = XDocument.Load(Path.Combine(project, "textresources.csv")).Root.Elements("Item")
				.Select(i => (Original: i.Element("Original").Value, Translation: i.Element("Translation").Value)).ToList();
			var originals = items.Select(i => i.Original).ToList();
			// Each original is what Translator looks up: the text inside $...$, with an entity caption's hint.
			foreach (string text in new[] { "Pull the lever", "Costs 5$", "Take a look here", "I should go there", "New game",
				"Dust falls.", "Lamp", "#O#Old bone", "Light me", "Burn", "Crypt door", "Your name",
				"Gate", "Crypt", "Too dark.", "Who goes there?", "Find the bones.", "The crypt is cold." })
				Assert.Contains(text, originals);
			Assert.DoesNotContain(originals, o => o.Contains('$') && o != "Costs 5$");
			// "Pull the lever" is in both Riddle.cs and MainMenu.cs, yet listed once.
			Assert.Single(originals, "Pull the lever");
			Assert.DoesNotContain("Not a game text", originals);
			Assert.DoesNotContain("plain", originals);
			Assert.DoesNotContain(originals, o => o.Trim().Length == 0);
			// The "#O#" hint is only in the original; the translation starts as the bare caption.
			Assert.Equal("Old bone", items.Single(i => i.Original == "#O#Old bone").Translation);
		} finally {
			Directory.Delete(project, true);
		}
	}
}
