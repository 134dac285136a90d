/*
 * Exercises the scenario engine on a fresh blank Player for each test. The Game helper makes that
 * player current and restores the previous current player on Dispose, because conditions and hints
 * read Player.currentPlayer. Rules load scenario items from JSON. GetReaction and
 * GetDefaultReaction answer actions, GetHint finds the next step, and conditions are created and
 * checked directly. A round-trip test reads one sample of each action, condition and reaction
 * class, saves it, compares it key by key and reads it back. It then uses reflection to report any
 * concrete class in those namespaces that has no sample. Save picks the right SaveToJson for any
 * of the three kinds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HOGFramework.model;
using HOGFramework.model.scenario;
using HOGFramework.model.scenario.action;
using HOGFramework.model.scenario.reaction;
using LitJson;
using Xunit;

// The scenario engine as the game's player holds it: actions, conditions and reactions read from JSON, the answer
// to an action, hints and the condition rules, on the game's own locations ("Intro", "IntroRoad"). JSON is written
// with ' for ".
public class ScenarioTests
{
	static JsonData J(string json)
	{
		// Every apostrophe becomes a double quote, so "{'Type':'Cursor'}" parses as
		// {"Type":"Cursor"}; a literal apostrophe cannot appear in a value.
		return JsonMapper.ToObject(json.Replace('\'', '"'));
	}

	// A new game of its own made the current player for the test (conditions and hints read Player.currentPlayer).
	sealed class Game : IDisposable
	{
		/// <summary>
		/// Initialized before the constructor body replaces Player.currentPlayer, so Dispose
		/// restores the player that was current before.
		/// </summary>
		readonly Player previous = Player.currentPlayer;
		public readonly Player Player;

		public Game()
		{
			Player = new Player();
			// A GUID in the name keeps each game's profile apart from those of other tests.
			Player.LoadBlank("Scenario" + Guid.NewGuid().ToString("N"));
			Player.currentPlayer = Player;
		}

		public Entity this[string reference]
		{
			// Resolves a "Location.Entity" reference, such as "Intro.Key", against this game's own
			// locations.
			get { return Entity.FromString(reference, Player.Locations); }
		}

		public void Rules(string items)
		{
			// Wraps the given items in one Items array and loads them as the whole scenario.
			Player.Scenario.LoadFromJson(J("{'Items':[" + items + "]}"), Player.Locations);
		}

		public void PickUp(string reference)
		{
			var entity = this[reference];
			// Does by hand what a pick-up leaves behind: the entity is in the inventory, its
			// PickupCount is raised, and it is extracted from its location.
			Player.Inventory.Add(entity);
			entity.PickupCount++;
			entity.Location.ExtractEntity(entity);
		}

		public void Dispose()
		{
			Player.currentPlayer = previous;
		}
	}

	// One sample of every action, condition and reaction class; each must read, save and read back the same.
	static readonly string[] Actions = {
		"{'Type':'MouseDown','Entity':'Intro.Key'}", "{'Type':'MouseUp','Entity':'Intro.Key'}",
		"{'Type':'MouseEnter','Entity':'Intro.Key'}", "{'Type':'MouseLeave','Entity':'Intro.Key'}",
		"{'Type':'BeforePickUp','Entity':'Intro.Key'}", "{'Type':'PickUp','Entity':'Intro.Key'}",
		"{'Type':'ClickOnMap'}", "{'Type':'ClickOnJournal'}", "{'Type':'ExitCloseUp'}",
		"{'Type':'EnterLocation','Location':'Intro'}", "{'Type':'PuzzleInfo','Location':'Intro'}", "{'Type':'PuzzleClose','Location':'Intro'}",
	};

	static readonly string[] Conditions = {
		"{'Type':'And','Conditions':[{'Type':'CurrentLocation','Location':'Intro'},{'Type':'IsDemo','Value':true}]}",
		"{'Type':'Or','Conditions':[{'Type':'Cursor','Entity':'Intro.Key'},{'Type':'Cursor'}]}",
		"{'Type':'Not','Condition':{'Type':'PickedUp','Entity':'Intro.Key'},'FailReactions':[{'Type':'Think','Enqueue':false,'Thought':'$No.$','Speech':false}]}",
		"{'Type':'CurrentLocation','Location':'IntroRoad'}", "{'Type':'Cursor','Entity':'Intro.Key'}",
		"{'Type':'EnqueuedToDisable','Entity':'Intro.Key','Value':false}",
		"{'Type':'EntityState','Entity':'Intro.Key','AppearenceEnabled':true,'PerformanceEnabled':false}",
		"{'Type':'FieldValueEquals','Location':'Intro','Name':'flag','Value':'False'}",
		"{'Type':'HaveJournalEntry','Entry':['A','B']}", "{'Type':'IsDemo','Value':true}",
		"{'Type':'IsOnCurrentPage','Entity':'Intro.Key'}", "{'Type':'IsVisited','Location':'Intro','IsVisited':true}",
		"{'Type':'MetaProperty','Location':'Intro','Name':'Door','Value':'Open'}",
		"{'Type':'PickedUp','Entity':['Intro.Key','Intro.ToRoad'],'Operator':'Or'}",
	};

	static readonly string[] Reactions = {
		"{'Type':'AddJournalEntry','Entry':'E','Silent':true}", "{'Type':'AddMapLocationReplacement','ID':'Intro','NewID':'IntroRoad','MarkAsVisited':true}",
		"{'Type':'AddObjective','ID':'O','Text':'$T$','Enqueue':true}", "{'Type':'AddObjectiveToLocationMap','ObjectiveID':'O','Location':'Intro'}",
		"{'Type':'AllowCloseUpClosing','AllowClosing':false}",
		"{'Type':'CallMethod','Location':'Intro','Name':'M','Params':[{'Type':'Integer','Value':3},{'Type':'Float','Value':1.5},{'Type':'Boolean','Value':true},{'Type':'String','Value':'s'}]}",
		"{'Type':'CharacterAnimation','CharacterEntity':'Intro.Key','AnimationType':'AppearFast'}", "{'Type':'CharacterDisappear','CharacterEntity':'Intro.Key'}",
		"{'Type':'CompleteObjective','ID':'O'}", "{'Type':'DetachFromCursor','ReturnToInventory':true}", "{'Type':'DisableEntityOnExit','Entity':'Intro.Key'}",
		"{'Type':'EnableFireResistance','Enabled':true}", "{'Type':'EnablePuzzleUI'}", "{'Type':'ExitCloseUp','GoToLocation':'Intro','FadeColor':'White'}",
		"{'Type':'LoadLevel','Name':'MainMenu'}", "{'Type':'None','ConsiderByHint':true}", "{'Type':'OpenCloseUp','Location':'IntroRoad'}",
		"{'Type':'PickUp','Entity':'Intro.Key','PickUpMode':'Zoom'}", "{'Type':'PlayAnimation','Location':'Intro','Animation':'A'}",
		"{'Type':'PlayCueMusic','Location':'Intro','URL':'u'}", "{'Type':'PlayCutScene','URL':'c','ShowSkip':false}", "{'Type':'PlaySound','ID':'s','URL':'u'}",
		"{'Type':'Queueable','Enqueue':true}", "{'Type':'RemotePlayAnimation','Location':'Intro','Animation':'A','EnqueueInLocation':'IntroRoad'}",
		"{'Type':'RemoveFromInventory','Entity':'Intro.Key'}", "{'Type':'SetChapter','ChapterNumber':2}", "{'Type':'SetCursor','CursorType':'Take'}",
		"{'Type':'SetEntityState','Entity':'Intro.Key','PerformanceEnabled':false}", "{'Type':'SetExitCursor','Direction':'Up','Caption':'$c$'}",
		"{'Type':'SetFieldValue','Location':'Intro','Name':'n','Value':'v'}", "{'Type':'SetHUDVisibility','Visible':false}",
		"{'Type':'SetLocationObjective','Location':'Intro','Name':'n'}", "{'Type':'SetMetaProperty','Location':'Intro','Name':'n','Value':'v'}",
		"{'Type':'SetSounds','Location':'Intro','MusicURL':'m'}", "{'Type':'ShowJournal','OpenAtEntry':'E'}", "{'Type':'ShowTalisman'}",
		"{'Type':'Speech','Text':'$t$','Character':'Raphael'}", "{'Type':'GoToLocation','Location':'IntroRoad','FadeColor':'White','Enqueue':true}",
		"{'Type':'SwitchLocation','Location':'IntroRoad'}", "{'Type':'Think','Thought':'$x$','Speech':true}", "{'Type':'StopSound','ID':'s'}",
		"{'Type':'StopAnimation','Location':'Intro','Animation':'A'}",
	};

	[Fact]
	public void EveryActionConditionAndReactionReadsSavesAndReadsBack()
	{
		using (var game = new Game()) {
			var locations = game.Player.Locations;
			// Each kind pairs the base class, its samples and a reader bound to this game's
			// locations.
			var kinds = new (Type, string[], Func<JsonData, object>)[] {
				(typeof(ScenarioAction), Actions, data => ScenarioAction.CreateFromJson(data, locations)),
				(typeof(ScenarioCondition), Conditions, data => ScenarioCondition.CreateFromJson(data, locations)),
				(typeof(ScenarioReaction), Reactions, data => ScenarioReaction.CreateFromJson(data, locations)),
			};
			var failures = new List<string>();
			foreach (var (kind, samples, read) in kinds) {
				var covered = new HashSet<Type>();
				foreach (var sample in samples) {
					var json = J(sample);
					var first = read(json);
					covered.Add(first.GetType());
					var saved = Save(first);
					// Every key of the sample must exist in the saved JSON with the same JSON
					// text. Extra keys the saver adds are allowed, so defaults written out do not
					// count as failures.
					foreach (var key in json.GetNames()) {
						if (!saved.Exists(key) || saved[key].ToJson() != json[key].ToJson())
							failures.Add(sample + " saved as " + saved.ToJson() + ": " + key + " differs");
					}
					// The saved JSON is turned back into text and parsed again before reading, so
					// the second object is built only from what was saved.
					var again = read(JsonMapper.ToObject(saved.ToJson()));
					// actions and reactions are matched by value
					if (Save(again).ToJson() != saved.ToJson() || (kind != typeof(ScenarioCondition) && !again.Equals(first)))
						failures.Add(sample + " read back differs: " + Save(again).ToJson());
				}
				// The namespace is derived from the base class name: ScenarioAction gives
				// "action", so concrete subclasses in HOGFramework.model.scenario.action must each
				// have a sample. Subclasses in other namespaces are not required.
				var classes = kind.Assembly.GetTypes().Where(t => kind.IsAssignableFrom(t) && !t.IsAbstract
					&& t.Namespace == kind.Namespace + "." + kind.Name.Substring("Scenario".Length).ToLowerInvariant());
				foreach (var type in classes)
					if (!covered.Contains(type)) failures.Add("no sample of " + type.FullName);
			}
			// Failures are collected across all samples and reported together, so one run lists
			// every broken class.
			Assert.True(failures.Count == 0, string.Join("\n", failures));
		}
	}

	static string[] Thoughts(ScenarioReaction[] reactions)
	{
		// Think reactions are shown by their Thought and others by their type name. The assertions
		// show that a Think read from 'Been there' holds "$Been there$".
		return reactions.Select(reaction => reaction is Think ? ((Think)reaction).Thought : reaction.GetType().Name).ToArray();
	}

	[Fact]
	public void AnActionGetsTheReactionsOfItsHoldingItemsElseTheFailOnesElseTheDefaults()
	{
		using (var game = new Game()) {
			game.Rules(@"
				{'Action':{'Type':'MouseDown','Entity':'Intro.ToRoad'},'Condition':{'Type':'HaveJournalEntry','Entry':'Never','FailReactions':[]},
				 'Reactions':[{'Type':'Think','Thought':'Never'}]},
				{'Action':{'Type':'MouseDown','Entity':'Intro.ToRoad'},'Condition':{'Type':'Cursor','Entity':'Intro.Key','FailReactions':[{'Type':'Think','Thought':'Locked'}]},
				 'Reactions':[{'Type':'AddJournalEntry','Entry':'Opened'}]},
				{'Action':{'Type':'MouseDown','Entity':'Intro.Key'},'Reactions':[{'Type':'Think','Thought':'Other entity'}]},
				{'Action':{'Type':'MouseUp','Entity':'Intro.ToRoad'},'Reactions':[{'Type':'Think','Thought':'Other action'}]},
				{'Action':{'Type':'MouseDown','Entity':'Intro.ToRoad'},'Condition':{'Type':'IsVisited','Location':'IntroRoad','IsVisited':true},
				 'Reactions':[{'Type':'Think','Thought':'Been there'}]},
				{'Action':{'Type':'MouseDown','Entity':'Intro.ToRoad'},'Default':true,'Reactions':[{'Type':'Think','Thought':'Default'}]},
				{'Action':{'Type':'MouseDown','Entity':'Intro.Background'},'Condition':{'Type':'IsVisited','Location':'IntroRoad','IsVisited':true},
				 'Reactions':[{'Type':'Think','Thought':'Seen'}]},
				{'Action':{'Type':'MouseDown','Entity':'Intro.Background'},'Default':true,'Reactions':[{'Type':'Think','Thought':'Nothing here'}]}");
			var scenario = game.Player.Scenario;
			var road = new MouseDown(game["Intro.ToRoad"]);

			game.Player.Cursor = game["Intro.Key"];
			game.Player.Locations["IntroRoad"].IsVisited = true;
			// With the key on the cursor and IntroRoad visited, both the Cursor item and the
			// IsVisited item hold, and their reactions come in rule order. The Never item fails
			// and the Default item is not used.
			Assert.Equal(new[] { "AddJournalEntry", "$Been there$" }, Thoughts(scenario.GetReaction(road)));

			game.Player.Cursor = null;
			// Without the cursor only the visited item holds. Locked is not given, because fail
			// reactions appear only when no item holds.
			Assert.Equal(new[] { "$Been there$" }, Thoughts(scenario.GetReaction(road)));

			game.Player.Locations["IntroRoad"].IsVisited = false;
			// With no item holding, the reactions are the fail reactions of the Cursor item; the
			// empty FailReactions of Never add nothing. The Default item answers only
			// GetDefaultReaction.
			Assert.Equal(new[] { "$Locked$" }, Thoughts(scenario.GetReaction(road)));
			Assert.Equal(new[] { "$Default$" }, Thoughts(scenario.GetDefaultReaction(road)));

			var background = new MouseDown(game["Intro.Background"]);
			// Seen fails and has no fail reactions, so the answer is empty and only the default
			// reaction gives Nothing here.
			Assert.Empty(scenario.GetReaction(background));
			Assert.Equal(new[] { "$Nothing here$" }, Thoughts(scenario.GetDefaultReaction(background)));
		}
	}

	static string HintText(Game game)
	{
		var hint = game.Player.Scenario.GetHint();
		if (hint == null) return null;
		// Builds the message followed by each position's entity reference, separated by spaces,
		// for example "$Pick this up$ Intro.Key".
		return hint.Message + string.Concat(hint.Positions.Select(position => " " + ((Hint.EntityPosition)position).Entity));
	}

	// The key lies in Intro; the road leads from Intro to IntroRoad (no way back), where the signpost wants the key.
	const string HintRules = @"
		{'Action':{'Type':'MouseDown','Entity':'Intro.Key'},'Reactions':[{'Type':'PickUp','Entity':'Intro.Key','PickUpMode':'ToInventory'}]},
		{'Action':{'Type':'MouseDown','Entity':'Intro.ToRoad'},'Reactions':[{'Type':'GoToLocation','Location':'IntroRoad'}]},
		{'Action':{'Type':'MouseDown','Entity':'IntroRoad.Signpost'},'Condition':{'Type':'Cursor','Entity':'Intro.Key'},
		 'Reactions':[{'Type':'AddJournalEntry','Entry':'Signpost'}]}";

	[Fact]
	public void HintPointsAtTheNearestThingToDoOrTheWayThere()
	{
		using (var game = new Game()) {
			game.Rules(HintRules);
			Assert.Equal("$Pick this up$ Intro.Key", HintText(game));

			game.PickUp("Intro.Key");
			// Once the key is held, Intro has nothing left to do; the signpost rule is in
			// IntroRoad, so the hint points at the exit that leads there.
			Assert.Equal("$I should go there$ Intro.ToRoad", HintText(game));

			game.Player.GoToLocation("IntroRoad");
			// In IntroRoad the key is in the inventory but not on the cursor, so the hint names
			// both the key and the signpost.
			Assert.Equal("$Use this here$ Intro.Key IntroRoad.Signpost", HintText(game));

			game.Player.Cursor = game["Intro.Key"];
			// With the key already on the cursor, only the signpost is left to click.
			Assert.Equal("$Take a look here$ IntroRoad.Signpost", HintText(game));
		}
	}

	[Fact]
	public void HintLeadsOutOfACloseUpAndIsNoneWhenNothingCanBeReached()
	{
		using (var game = new Game()) {
			game.Rules(HintRules);
			game.Player.CloseUpLocation("IntroRoad");
			// In a close-up of IntroRoad, the hint asks to leave the close-up.
			Assert.Equal("$I should leave this place$", HintText(game));

			game.Player.GoToLocation("IntroRoad");
			// In IntroRoad with the key still in Intro and no way back, nothing can be reached, so
			// no hint is given.
			Assert.Null(HintText(game));
		}
	}

	static bool Check(Game game, string condition)
	{
		return ScenarioCondition.CreateFromJson(J(condition), game.Player.Locations).Check();
	}

	[Fact]
	public void AndOrAndNotCombineTheirConditions()
	{
		using (var game = new Game()) {
			var and = ScenarioCondition.CreateFromJson(J(@"{'Type':'And','Conditions':[{'Type':'CurrentLocation','Location':'Intro'},
				{'Type':'Cursor','Entity':'Intro.Key','FailReactions':[{'Type':'Think','Thought':'Need the key'}]}]}"),
				game.Player.Locations);
			Assert.False(and.Check());
			Assert.Equal(new[] { "$Need the key$" }, Thoughts(and.FailReactions.ToArray()));
			// FeasibleCheck fails while the key is nowhere the player can use. Once the key is in
			// the inventory it passes, even though Check still fails until the key is on the
			// cursor.
			Assert.False(and.FeasibleCheck());
			game.Player.Inventory.Add(game["Intro.Key"]);
			Assert.True(and.FeasibleCheck()); // the key can be taken onto the cursor
			game.Player.Cursor = game["Intro.Key"];
			Assert.True(and.Check());

			const string or = "{'Type':'Or','Conditions':[{'Type':'IsVisited','Location':'IntroRoad','IsVisited':true},{'Type':'Cursor'}]}";
			// Neither part holds at first: IntroRoad is unvisited and, in a new game, the cursor
			// check without an entity fails. Marking IntroRoad visited is enough for Or.
			Assert.False(Check(game, or));
			game.Player.Locations["IntroRoad"].IsVisited = true;
			Assert.True(Check(game, or));

			var not = ScenarioCondition.CreateFromJson(J("{'Type':'Not','Condition':{'Type':'PickedUp','Entity':'Intro.Key'}}"),
				game.Player.Locations);
			Assert.True(not.Check() && not.FeasibleCheck());
			game["Intro.Key"].PickupCount = 1;
			// With the key picked up, Not fails in both Check and FeasibleCheck.
			Assert.False(not.Check() || not.FeasibleCheck());
		}
	}

	[Fact]
	public void PickedUpNeedsEveryEntityUnlessItsOperatorIsOr()
	{
		using (var game = new Game()) {
			game["Intro.Key"].PickupCount = 1;
			Assert.True(Check(game, "{'Type':'PickedUp','Entity':'Intro.Key'}"));
			// Only the key has a PickupCount of 1. The default operator and "And" require both
			// entities and fail; "Or" needs one and passes. With neither entity picked up, even
			// "Or" fails.
			Assert.False(Check(game, "{'Type':'PickedUp','Entity':['Intro.Key','Intro.ToRoad']}"));
			Assert.False(Check(game, "{'Type':'PickedUp','Entity':['Intro.Key','Intro.ToRoad'],'Operator':'And'}"));
			Assert.True(Check(game, "{'Type':'PickedUp','Entity':['Intro.Key','Intro.ToRoad'],'Operator':'Or'}"));
			Assert.False(Check(game, "{'Type':'PickedUp','Entity':['Intro.ToRoad','IntroRoad.Signpost'],'Operator':'Or'}"));
		}
	}

	[Fact]
	public void MetaPropertyTakesAnAbsentPropertyForAnEmptyValue()
	{
		using (var game = new Game()) {
			// An absent Door property equals the empty value, but not "Open"; after Door is set to
			// "Open" the results swap.
			Assert.True(Check(game, "{'Type':'MetaProperty','Location':'Intro','Name':'Door','Value':''}"));
			Assert.False(Check(game, "{'Type':'MetaProperty','Location':'Intro','Name':'Door','Value':'Open'}"));
			game.Player.Locations["Intro"].MetaProperties["Door"] = "Open";
			Assert.True(Check(game, "{'Type':'MetaProperty','Location':'Intro','Name':'Door','Value':'Open'}"));
			Assert.False(Check(game, "{'Type':'MetaProperty','Location':'Intro','Name':'Door','Value':''}"));
		}
	}

	static JsonData Save(object element)
	{
		// Chooses the SaveToJson matching the element's base class. Anything that is neither an
		// action nor a condition is cast to a reaction.
		if (element is ScenarioAction) return ((ScenarioAction)element).SaveToJson();
		if (element is ScenarioCondition) return ((ScenarioCondition)element).SaveToJson();
		return ((ScenarioReaction)element).SaveToJson();
	}
}
