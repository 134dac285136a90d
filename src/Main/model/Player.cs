/*
 * Keeps each saved profile's state (name, options, difficulty, locations, inventory, journal,
 * objectives and map replacements) and reads and writes it as JSON files in one folder per
 * profile. The static constructor builds the profile table the first time the type is used.
 * LoadProfiles reads only each folder's Profile and Options files, then LoadGameData picks the
 * last used profile from game.data, and a stub profile is made when none exist. LoadData later
 * reads the full state and turns the stored location IDs and inventory JSON into live objects;
 * until then SaveToJson writes those stored values back unchanged. Save writes a marker file first
 * and deletes it last, so LoadData treats a half-written save as broken and starts the profile
 * over with LoadBlank.
 */
using System;
using System.IO;
using CustomCollections;
using FlatFramework;
using LitJson;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Screen = UnityEngine.Screen;

namespace HOGFramework.model
{
	public class Player
	{
		/// <summary>
		/// Stored in the Profile file by its name and parsed back with Enum.Parse, so renaming a
		/// member makes older profiles fail to load.
		/// </summary>
		public enum DifficultyMode
		{
			Casual,
			Challenge,
		}

		public delegate void Callback();

		const string VERSION = "ReleaseCandidate_12";

		const string STARTING_LOCATION = "Intro";

		/// <summary>
		/// Keyed by Name. LoadProfiles empties and refills it, CreateNewPlayer adds to it and
		/// DeletePlayer removes from it.
		/// </summary>
		private static Dictionary<string, Player> players;

		public DifficultyMode Difficulty;

		/// <summary>
		/// Set only on the fallback profile that the static constructor makes when no profile could
		/// be found.
		/// </summary>
		public bool Stub;

		private Inventory inventory;

		/// <summary>
		/// Keyed by Location.ID. LoadBlank rebuilds it from bundled resources and LoadData rebuilds
		/// it from .loc files; Save writes one .loc file per entry.
		/// </summary>
		private Dictionary<string, Location> locations = new Dictionary<string, Location>();

		/// <summary>
		/// Maps a location ID to the ID used in its place. AddMapLocationReplacement never stores
		/// an ID mapped to itself.
		/// </summary>
		private Dictionary<string, string> mapLocationReplacements = new Dictionary<string, string>();

		/// <summary>
		/// Read by LoadFromJson as plain text and resolved against locations only in LoadData,
		/// which then clears it; SaveToJson writes it back while the profile is not loaded.
		/// </summary>
		private string LoadedCurrentLocationID;

		private Location currentLocation;

		public Callback CurrentLocationChanged;

		private string LoadedCurrentCloseUpLocationID;

		private Location currentCloseUpLocation;

		public Callback CurrentCloseUpLocationChanged;

		/// <summary>
		/// These three are reloaded in place by LoadBlank and LoadData rather than replaced, so
		/// references held elsewhere stay valid.
		/// </summary>
		public readonly Scenario Scenario = new Scenario();

		public readonly Tutorial Tutorial = new Tutorial();

		public readonly EntityGroups EntityGroups = new EntityGroups();

		/// <summary>
		/// True when LoadProfiles failed on at least one profile folder during the static
		/// constructor.
		/// </summary>
		public static bool BriefLoadingErrorOccured;

		private List<string> journalEntries = new List<string>();

		public Callback JournalContentChanged;

		private List<PlayerObjective> objectives = new List<PlayerObjective>();

		public Callback OnNewObjective;

		public Callback OnCompleteObjective;

		private Entity cursor;

		/// <summary>
		/// Raw inventory JSON from the Profile file, kept unparsed until LoadData can resolve it
		/// against the loaded locations.
		/// </summary>
		private JsonData inventoryData;

		public int CurrentChapter;

		public float MusicVolume;

		public float SoundVolume;

		public float DialogueVolume;

		public bool FullScreen;

		public bool SystemCursor;

		/// <summary>
		/// Set by the static constructor, LoadGameData and RecreateCurrentPlayer; CreateNewPlayer
		/// does not change it.
		/// </summary>
		public static Player currentPlayer { get; set; }

		public static Dictionary<string, Player> Players
		{
			get
			{
				return players;
			}
		}

		public bool IsLoaded { get; set; }

		public bool IsFinished { get; set; }

		public bool FireResistanceActive { get; set; }

		public string Name { get; private set; }

		public IImmutableDictionary<string, Location> Locations
		{
			get
			{
				return locations;
			}
		}

		public IImmutableDictionary<string, string> MapLocationReplacements
		{
			get
			{
				return mapLocationReplacements;
			}
		}

		/// <summary>
		/// Created on first access, so callers such as LoadData and RecreateCurrentPlayer can use
		/// it before any inventory is loaded.
		/// </summary>
		public Inventory Inventory
		{
			get
			{
				if (inventory == null)
				{
					inventory = new Inventory();
				}
				return inventory;
			}
		}

		public IImmutableList<string> JournalEntries
		{
			get
			{
				return journalEntries;
			}
		}

		public IImmutableList<PlayerObjective> Objectives
		{
			get
			{
				return objectives;
			}
		}

		public Location CurrentLocation
		{
			get
			{
				return currentLocation;
			}
			set
			{
				// Every assignment raises CurrentLocationChanged, even when the same location is
				// set again.
				currentLocation = value;
				if (CurrentLocationChanged != null)
				{
					CurrentLocationChanged();
				}
			}
		}

		public Location CurrentCloseUpLocation
		{
			get
			{
				return currentCloseUpLocation;
			}
			set
			{
				currentCloseUpLocation = value;
				if (CurrentCloseUpLocationChanged != null)
				{
					CurrentCloseUpLocationChanged();
				}
			}
		}

		/// <summary>
		/// Returns the open close-up when there is one, otherwise the main location; it is null
		/// only when both are null.
		/// </summary>
		public Location TopmostLocation
		{
			get
			{
				return currentCloseUpLocation ?? currentLocation;
			}
		}

		public Entity Cursor
		{
			get
			{
				return cursor;
			}
			set
			{
				cursor = value;
			}
		}

		/// <summary>
		/// The order matters: LoadProfiles must fill players before LoadGameData looks up the saved
		/// name, and the fallbacks below run only after both.
		/// </summary>
		static Player()
		{
			players = new Dictionary<string, Player>();
			// LoadProfiles returns false when any folder failed; by then it has already replaced
			// those folders with new profiles.
			BriefLoadingErrorOccured = !LoadProfiles();
			LoadGameData();
			// If there are no players in save file create one
			if (players.Count == 0)
			{
				Player player = new Player();
				player.Stub = true;
				player.LoadBlank("Player");
				player.FullScreen = true;
				player.SystemCursor = PerformanceAssessor.Performance == PerformanceLevel.Low;
				players.Add(player.Name, player);
				currentPlayer = player;
			}
			// If there is no current player but there are player in save file select the first from the list
			else if (currentPlayer == null)
			{
				// players is not empty in this branch, so MoveNext has an entry to move to; the
				// chosen profile is whichever entry the enumerator yields first.
				Dictionary<string, Player>.Enumerator enumerator = players.GetEnumerator();
				enumerator.MoveNext();
				currentPlayer = players[enumerator.Current.Key];
			}
		}

		/// <summary>
		/// Gets the profiles folder.
		/// </summary>
		/// <returns>The profiles folder.</returns>
		private static string GetProfilesFolder()
		{
			return Paths.PersistentDataPath;
		}

		/// <summary>
		/// Determines whether this instance is demo.
		/// </summary>
		/// <returns><c>true</c> if this instance is demo; otherwise, <c>false</c>.</returns>
		public static bool IsDemo()
		{
			// Depends only on which bundles are present, not on any profile data.
			return !Bundles.Contains("Generic.2");
		}

		/// <summary>
		/// Gets the player's folder.
		/// </summary>
		/// <returns>The folder.</returns>
		private string GetFolder()
		{
			// LoadProfiles turns folder names back into profile names with Utils.DecodeFrom64, so
			// that call and EncodeTo64 here must stay inverse.
			return Path.Combine(GetProfilesFolder(), Utils.EncodeTo64(Name));
		}

		/// <summary>
		/// Determines whether this instance is demo finished.
		/// </summary>
		/// <returns><c>true</c> if this instance is demo finished; otherwise, <c>false</c>.</returns>
		public bool IsDemoFinished()
		{
			return journalEntries.Contains("SawTheBeast");
		}

		/// <summary>
		/// Mapping an ID to itself clears any replacement. Example: ("A","B") stores A→B, and a
		/// later ("A","A") removes the key, so GetMapLocationReplacement("A") returns "A".
		/// markAsVisited marks newId, so newId must be a loaded location ID.
		/// </summary>
		public void AddMapLocationReplacement(string locationId, string newId, bool markAsVisited)
		{
			if (locationId == newId)
			{
				if (mapLocationReplacements.ContainsKey(locationId))
				{
					mapLocationReplacements.Remove(locationId);
				}
			}
			else
			{
				mapLocationReplacements[locationId] = newId;
			}
			if (markAsVisited)
			{
				Locations[newId].IsVisited = true;
			}
		}

		public List<string> GetLocationsList()
		{
			var list = new List<string>();
			foreach (string location in locations.Keys)
				list.Add(location);
			return list;
		}

		public string GetMapLocationReplacement(string locationId)
		{
			// Returns the ID unchanged when no replacement is stored.
			return !mapLocationReplacements.ContainsKey(locationId) ? locationId : mapLocationReplacements[locationId];
		}

		public void AddJournalEntry(string entryName)
		{
			AddJournalEntry(entryName, false);
		}

		/// <summary>
		/// Duplicate names are ignored, so no notification fires twice. An entry whose name
		/// contains "#" is stored but does not set Journal.NewPageAcquired. silent suppresses only
		/// the callback, not that flag.
		/// </summary>
		public void AddJournalEntry(string entryName, bool silent)
		{
			if (journalEntries.Contains(entryName))
			{
				return;
			}
			journalEntries.Add(entryName);
			if (!entryName.Contains("#"))
			{
				Journal.NewPageAcquired = true;
			}
			if (JournalContentChanged != null && !silent)
			{
				JournalContentChanged.Invoke();
			}
		}

		public void AddNewObjective(string id, string text)
		{
			AddNewObjective(id, text, false);
		}

		/// <summary>
		/// Case is ignored, as in CompleteObjective, so "Door" and "door" count as the same
		/// objective.
		/// </summary>
		private bool IsObjectiveExists(string id)
		{
			foreach (PlayerObjective objective in objectives)
			{
				if (string.Equals(objective.ID, id, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A repeated ID keeps the first objective's text. A non-silent add voices the text through
		/// the topmost location view's script channel, so GameController must have such a view with
		/// a script, and then fires OnNewObjective.
		/// </summary>
		public void AddNewObjective(string id, string text, bool silent)
		{
			if (IsObjectiveExists(id))
				return;

			objectives.Add(new PlayerObjective
			{
				ID = id,
				Text = text,
			});
			if (!silent)
				GameController.Instance.GetTopmostLocationVC().Location.LocationScript.MainChannel.AddPlayerSpeech(text);
			if (OnNewObjective != null && !silent)
				OnNewObjective();
		}

		/// <summary>
		/// Only the first case-insensitive match is checked, and it changes only when it is New. An
		/// unknown ID, or one already Completed or CompletedWatched, changes nothing and fires no
		/// callback.
		/// </summary>
		public void CompleteObjective(string id)
		{
			bool completedMissionChanged = false;
			foreach (var objective in objectives)
			{
				if (string.Equals(objective.ID, id, StringComparison.OrdinalIgnoreCase))
				{
					if (objective.State == PlayerObjective.ObjectiveState.New)
					{
						objective.State = PlayerObjective.ObjectiveState.Completed;
						completedMissionChanged = true;
					}
					break;
				}
			}
			if (completedMissionChanged && OnCompleteObjective != null)
				OnCompleteObjective();
		}

		public void AddToInventory(Entity entity)
		{
			Inventory.Add(entity);
		}

		public void RemoveFromInventory(Entity entity)
		{
			Inventory.Remove(entity);
		}

		/// <summary>
		/// A close-up that forbids exit also blocks leaving the main location. A missing location
		/// or script counts as allowing exit.
		/// </summary>
		public bool CanExitFromCurrentLocation()
		{
			if (!CanExitFromCurrentCloseUp())
				return false;

			if (CurrentLocation == null)
				return true;

			if (CurrentLocation.LocationScript == null)
				return true;

			if (CurrentLocation.LocationScript.ExitAllowed())
				return true;

			return false;
		}

		public bool CanExitFromCurrentCloseUp()
		{
			if (CurrentCloseUpLocation == null)
				return true;
			if (CurrentCloseUpLocation.LocationScript == null)
				return true;

			if (CurrentCloseUpLocation.LocationScript.ExitAllowed())
				return true;

			return false;
		}

		private JsonData SaveJournalToJson()
		{
			JsonData result = new JsonData(JsonType.Array);
			foreach (string entryName in journalEntries)
				result.Add(entryName);
			return result;
		}

		/// <summary>
		/// Replaces the list in file order without going through AddJournalEntry, so no flag or
		/// callback is triggered and repeated names in the file are kept.
		/// </summary>
		private void LoadJournalFromJson(JsonData data)
		{
			journalEntries.Clear();
			for (int i = 0; i < data.Count; i++)
			{
				journalEntries.Add(data[i].ToString());
			}
		}

		private JsonData SaveObjectivesToJson()
		{
			JsonData result = new JsonData(JsonType.Array);
			foreach (PlayerObjective objective in objectives)
			{
				result.Add(objective.SaveToJson());
			}
			return result;
		}

		/// <summary>
		/// Replaces the list without firing OnNewObjective or voicing any text.
		/// </summary>
		private void LoadObjectivesFromJson(JsonData data)
		{
			objectives.Clear();
			for (int i = 0; i < data.Count; i++)
			{
				PlayerObjective playerObjective = new PlayerObjective();
				playerObjective.LoadFromJson(data[i]);
				objectives.Add(playerObjective);
			}
		}

		/// <summary>
		/// Each pair becomes an object with ID and Replacement keys inside a JSON array, which is
		/// the shape LoadMapLocationReplacementsFromJson reads.
		/// </summary>
		private JsonData SaveMapLocationReplacementsToJson()
		{
			var result = new JsonData(JsonType.Array);
			foreach (var oldId in mapLocationReplacements.Keys)
			{
				var json = new JsonData(JsonType.Object);
				json["ID"] = oldId;
				json["Replacement"] = mapLocationReplacements[oldId];
				result.Add(json);
			}

			return result;
		}

		/// <summary>
		/// Goes through AddMapLocationReplacement with markAsVisited false, so visited flags come
		/// only from the .loc files and pairs that map an ID to itself are dropped.
		/// </summary>
		private void LoadMapLocationReplacementsFromJson(JsonData data)
		{
			mapLocationReplacements.Clear();
			for (int i = 0; i < data.Count; i++)
			{
				AddMapLocationReplacement(data[i]["ID"].ToString(), data[i]["Replacement"].ToString(), false);
			}
		}

		/// <summary>
		/// game.data holds one line with the current player's name. With no current player the file
		/// is written empty, and LoadGameData then reads an empty name.
		/// </summary>
		public static void SaveGameData()
		{
			if (Config.Data.AsBool("BypassSaving", false)) return;
			string metaFileName = Path.Combine(GetProfilesFolder(), "game.data");
			TextWriter writer = new StreamWriter(metaFileName);
			if (Player.currentPlayer != null)
				// writing down current player name to database
				writer.WriteLine(Player.currentPlayer.Name);
			writer.Flush();
			writer.Close();
		}

		/// <summary>
		/// Needs players already filled. currentPlayer is left unchanged when the file is missing
		/// or the name is not in players.
		/// </summary>
		public static void LoadGameData()
		{
			// Getting path to player profiles
			string metaFileName = Path.Combine(GetProfilesFolder(), "game.data");
			// Getting last used player name
			if (File.Exists(metaFileName))
			{
				TextReader reader = new StreamReader(metaFileName);
				string currentPlayerName = reader.ReadLine() ?? string.Empty;
				reader.Close();
				// if player name from the database is apropriate (players contains this name) make it as current
				if (players.ContainsKey(currentPlayerName))
					currentPlayer = players[currentPlayerName];
			}

		}
		/// <summary>
		/// Writes a full save to disk before adding the profile to players. It sets IsLoaded so
		/// LoadData won't read back what was just written. It does not make the profile current.
		/// </summary>
		public static Player CreateNewPlayer(string playerName, DifficultyMode difficultyMode)
		{
			Player player = new Player();
			player.LoadBlank(playerName);
			player.Difficulty = difficultyMode;
			player.Save();
			players.Add(player.Name, player);
			player.IsLoaded = true;
			return player;
		}

		/// <summary>
		/// Removes only the folder and the table entry; currentPlayer and game.data are left as
		/// they were.
		/// </summary>
		public static void DeletePlayer(Player player)
		{
			// Getting current player folder path
			string playerFolder = Path.Combine(GetProfilesFolder(), Utils.EncodeTo64(player.Name));
			// If it exists delete it with all files
			if (Directory.Exists(playerFolder))
				Directory.Delete(playerFolder, true);
			// Removing player from profiles list
			players.Remove(player.Name);
		}

		/// <summary>
		/// Each subfolder is one profile, named by decoding the folder name, and only its Profile
		/// and Options files are read here. A folder that fails is logged, deleted unless
		/// KeepCorruptedProfiles is set, and counted, and one fresh Casual profile is created per
		/// failure.
		/// </summary>
		public static bool LoadProfiles()
		{
			var result = true;
			players.Clear();
			var profilesFolder = GetProfilesFolder();
			// if there is no profiles folder it means we are just starting new game. So the current player will be created later
			if (!Directory.Exists(profilesFolder))
				return result;
			const int playerNumberStart = 1;
			int playerNumber = playerNumberStart;
			var profiles = Directory.GetDirectories(profilesFolder);
			int failedProfilesLoads = 0;
			foreach (var profile in profiles)
			{
				// Walking through profiles
				Player player = new Player();
				try
				{
					// Loading short information from a player's profile folder's files
					player.LoadBrief(Utils.DecodeFrom64(Utils.GetFileName(profile)));
					// The entry is added only after LoadBrief succeeds, so a profile that fails to
					// read never appears in players.
					players.Add(player.Name, player);
				}
				catch (Exception exc)
				{
					Debug.Log(exc.ToString());
					result = false;
					if (!Config.Data.AsBool("KeepCorruptedProfiles", false))
						Directory.Delete(Path.Combine(GetProfilesFolder(), Utils.GetFileName(profile)), true);

					failedProfilesLoads++;
				}
			}
			if (failedProfilesLoads > 0)
			{
				// playerNumber carries over between iterations. Example: two failures with
				// "Player" already taken: the first loop moves to "Player2", and the next starts
				// at "Player", finds it taken, and moves to "Player3".
				for (int i = 0; i < failedProfilesLoads; i++)
				{
					string playerName = "Player";
					while (Players.ContainsKey(playerName))
					{
						playerNumber++;
						playerName = string.Format("Player{0}", playerNumber);
					}
					CreateNewPlayer(playerName, DifficultyMode.Casual);
				}
				SaveGameData();
			}
			return result;
		}

		/// <summary>
		/// Resets options, difficulty and locations to defaults and rebuilds game state from
		/// bundled resources. Journal, objectives, replacements and inventory are not cleared here;
		/// LoadData's failure path clears them before calling it.
		/// </summary>
		public void LoadBlank(string name)
		{
			Name = name;
			MusicVolume = 0.5f;
			SoundVolume = 0.5f;
			DialogueVolume = 0.75f;
			FullScreen = Screen.fullScreen;
			SystemCursor = false;
			Difficulty = DifficultyMode.Casual;
			locations.Clear();
			// The catalog lists one resource name per line; a listed name with no resource is
			// logged and skipped.
			TextAsset locationsCatalog = Bundles.LoadResource("Game/Locations", typeof(TextAsset)) as TextAsset;
			using (TextReader reader = new StringReader(locationsCatalog.text))
			{
				string locationName;
				var locationDataPairs = new Dictionary<Location, JsonData>();
				while ((locationName = reader.ReadLine()) != null)
				{
					Location location = new Location();
					TextAsset locationData = Bundles.LoadResource(locationName, typeof(TextAsset)) as TextAsset;
					if (locationData == null)
					{
						Debug.LogError(string.Format("\"{0}.txt\" is not found but listed in location list. Rebuilding it should solve the problem.", locationName));
						continue;
					}
					using (TextReader readerLoc = new StringReader(locationData.text))
					{
						JsonData jsond = LitJson.JsonMapper.ToObject(readerLoc);
						location.LoadDataFromJson(jsond, true);
						locationDataPairs.Add(location, jsond);
						locations.Add(location.ID, location);
					}
				}
				// Scripts are loaded in a second pass, so each LoadScriptFromJson runs with every
				// location's data already in locations.
				foreach (Location location in locationDataPairs.Keys)
				{
					location.LoadScriptFromJson(locationDataPairs[location]);
				}
			}

			// Scenario, Tutorial and EntityGroups get the location table. Map is read through a
			// type-level call rather than a member of this profile.
			using (TextReader reader = new StringReader((Bundles.LoadResource(("Game/Scenario"), typeof(TextAsset)) as TextAsset).text))
				Scenario.LoadFromJson(LitJson.JsonMapper.ToObject(reader), locations);
			using (TextReader reader = new StringReader((Bundles.LoadResource("Game/Tutorial", typeof(TextAsset)) as TextAsset).text))
				Tutorial.LoadFromJson(LitJson.JsonMapper.ToObject(reader), locations);
			using (TextReader reader = new StringReader((Bundles.LoadResource("Game/ObjectivesLocations", typeof(TextAsset)) as TextAsset).text))
				Map.LoadFromJson(LitJson.JsonMapper.ToObject(reader));
			using (TextReader reader = new StringReader((Bundles.LoadResource("Game/EntityGroups", typeof(TextAsset)) as TextAsset).text))
				EntityGroups.LoadFromJson(LitJson.JsonMapper.ToObject(reader), locations);
			// Set through the field, so CurrentLocationChanged does not fire. The catalog must
			// include the starting location.
			currentLocation = locations[STARTING_LOCATION];
		}

		/// <summary>
		/// Reads only the Profile and Options files. Locations stay unloaded and IsLoaded stays
		/// false until LoadData runs.
		/// </summary>
		public void LoadBrief(string name)
		{
			Name = name;
			string folder = GetFolder();
			using (TextReader reader = new StreamReader(Path.Combine(folder, "Profile")))
			{
				LoadFromJson(LitJson.JsonMapper.ToObject(reader));
			}
			using (TextReader reader = new StreamReader(Path.Combine(folder, "Options")))
			{
				LoadOptionsFromJson(LitJson.JsonMapper.ToObject(reader));
			}
		}

		/// <summary>
		/// Returns true at once when the profile is already loaded. Otherwise it rebuilds locations
		/// from .loc files, resolves the IDs and inventory kept by LoadBrief, and then reads the
		/// remaining files. Any failure resets the profile to a new game and returns false.
		/// </summary>
		public bool LoadData()
		{
			if (IsLoaded)
			{
				return true;
			}
			try
			{
				locations.Clear();
				string folder = GetFolder();

				string saveInProgressMarkerFilePath = Path.Combine(folder, "SaveInProgress");
				// if saving markerfile is present we will not go further and will return false and will set "brand new player"
				if (File.Exists(saveInProgressMarkerFilePath))
					throw new Exception("Save progress marker file present");

				string[] files = Directory.GetFiles(folder);
				var locationDataPairs = new Dictionary<Location, JsonData>();
				foreach (string path in files)
				{
					// Profile, Options and the other state files share this folder, so only .loc
					// files are read as locations.
					if (Path.GetExtension(path) != ".loc")
					{
						continue;
					}
					Location location = new Location();
					using (TextReader reader = new StreamReader(path))
					{
						JsonData jsond = LitJson.JsonMapper.ToObject(reader);
						location.LoadDataFromJson(jsond, false);
						locationDataPairs.Add(location, jsond);
						locations.Add(location.ID, location);
					}
				}
				foreach (Location location in locationDataPairs.Keys)
				{
					location.LoadScriptFromJson(locationDataPairs[location]);
				}
				// inventoryData comes from LoadFromJson, so LoadBrief must have run on this
				// instance first.
				Inventory.LoadFromJson(inventoryData, locations);
				// The property setter fires CurrentLocationChanged, while the close-up below is
				// set through its field and fires nothing.
				CurrentLocation = locations[LoadedCurrentLocationID];
				if (!string.IsNullOrEmpty(LoadedCurrentCloseUpLocationID))
				{
					currentCloseUpLocation = locations[LoadedCurrentCloseUpLocationID];
				}
				LoadedCurrentCloseUpLocationID = string.Empty;
				LoadedCurrentLocationID = string.Empty;

				using (TextReader reader = new StreamReader(Path.Combine(folder, "Scenario")))
					Scenario.LoadFromJson(LitJson.JsonMapper.ToObject(reader), locations);
				using (TextReader reader = new StreamReader(Path.Combine(folder, "Tutorial")))
					Tutorial.LoadFromJson(LitJson.JsonMapper.ToObject(reader), locations);
				using (TextReader reader = new StreamReader(Path.Combine(folder, "ObjectivesLocations")))
					Map.LoadFromJson(LitJson.JsonMapper.ToObject(reader));
				using (TextReader reader = new StreamReader(Path.Combine(folder, "Journal")))
					LoadJournalFromJson(LitJson.JsonMapper.ToObject(reader));
				using (TextReader reader = new StreamReader(Path.Combine(folder, "Objectives")))
					LoadObjectivesFromJson(LitJson.JsonMapper.ToObject(reader));
				using (TextReader reader = new StreamReader(Path.Combine(folder, "MapLocationReplacements")))
					LoadMapLocationReplacementsFromJson(LitJson.JsonMapper.ToObject(reader));
				// Entity groups are always loaded from the resource object so they stay up to date
				using (TextReader reader = new StringReader((Bundles.LoadResource("Game/EntityGroups", typeof(TextAsset)) as TextAsset).text))
					EntityGroups.LoadFromJson(LitJson.JsonMapper.ToObject(reader), locations);
				IsLoaded = true;
			}
			catch (Exception exception)
			{
				Debug.Log(exception.ToString());
				// With ThrowExceptionOnPlayerLoadError set, the error propagates and none of the
				// reset below happens.
				if (Config.Data.AsBool("ThrowExceptionOnPlayerLoadError", false))
					throw;

				// The empty array replaces the stored inventory, so a later SaveToJson on this
				// still-unloaded profile writes no items. LoadBlank keeps Name but resets the
				// options and difficulty read by LoadBrief to defaults.
				inventoryData = new JsonData(JsonType.Array);
				// nothing read from the broken save stays in the new game
				Inventory.Clear();
				journalEntries.Clear();
				objectives.Clear();
				mapLocationReplacements.Clear();
				currentCloseUpLocation = null;
				LoadBlank(Name);
				// In case of failure we will emidiately return false. That is we are loading the game in a failure so we should warn user and start over from the beginning.
				return false;
			}
			return true;
		}

		/// <summary>
		/// Writes only Profile and Options and no progress marker, so LoadData's check is
		/// unaffected.
		/// </summary>
		public void SaveBrief()
		{
			if (Config.Data.AsBool("BypassSaving", false)) return;
			string folder = GetFolder();
			Directory.CreateDirectory(folder);
			using (TextWriter writer = new StreamWriter(Path.Combine(folder, "Profile"), false))
			{
				JsonWriter jwriter = new JsonWriter(writer);
				jwriter.PrettyPrint = true;
				SaveToJson().ToJson(jwriter);
				writer.Flush();
			}
			SaveOptions();
		}

		public void SaveOptions()
		{
			if (Config.Data.AsBool("BypassSaving", false)) return;
			string folder = GetFolder();
			Directory.CreateDirectory(folder);
			using (TextWriter writer = new StreamWriter(Path.Combine(folder, "Options"), false))
			{
				JsonWriter jwriter = new JsonWriter(writer);
				jwriter.PrettyPrint = true;
				SaveOptionsToJson().ToJson(jwriter);
				writer.Flush();
			}
		}

		/// <summary>
		/// Replaces the current profile with a fresh one under the same name and carries over the
		/// options and difficulty. DeletePlayer must run first so that the name is free in players
		/// again. CreateNewPlayer saves default options, so SaveBrief rewrites Options with the
		/// carried values.
		/// </summary>
		public static void RecreateCurrentPlayer()
		{
			string playerName = currentPlayer.Name;
			float musicVolume = currentPlayer.MusicVolume;
			float soundVolume = currentPlayer.SoundVolume;
			float dialogueVolume = currentPlayer.DialogueVolume;
			bool fullScreen = currentPlayer.FullScreen;
			bool systemCursor = currentPlayer.SystemCursor;
			DifficultyMode difficulty = currentPlayer.Difficulty;
			Player.DeletePlayer(currentPlayer);
			Player.currentPlayer = Player.CreateNewPlayer(playerName, difficulty);
			Player.currentPlayer.MusicVolume = musicVolume;
			Player.currentPlayer.SoundVolume = soundVolume;
			Player.currentPlayer.DialogueVolume = dialogueVolume;
			Player.currentPlayer.FullScreen = fullScreen;
			Player.currentPlayer.SystemCursor = systemCursor;
			Player.currentPlayer.Inventory.Clear();
			Player.currentPlayer.SaveBrief();
		}

		/// <summary>
		/// The marker file is written first and deleted last. If any write in between throws, the
		/// marker stays and the next LoadData treats the profile as broken.
		/// </summary>
		public void Save()
		{
			if (Config.Data.AsBool("BypassSaving", false)) return;
			string folder = GetFolder();
			Directory.CreateDirectory(folder);
			string saveInProgressMarkerFilePath = Path.Combine(folder, "SaveInProgress");
			using (TextWriter writer = new StreamWriter(saveInProgressMarkerFilePath, false))
			{
				writer.Write("SaveInProgress");
				writer.Flush();
			}
			foreach (Location location in locations.Values)
			{
				using (TextWriter writer = new StreamWriter(Path.Combine(folder, location.ID + ".loc"), false))
				{
					JsonWriter jwriter = new JsonWriter(writer);
					jwriter.PrettyPrint = true;
					location.SaveToJson().ToJson(jwriter);
					writer.Flush();
				}
			}

			using (TextWriter writer = new StreamWriter(Path.Combine(folder, "Objectives"), false))
			{
				JsonWriter jwriter = new JsonWriter(writer);
				jwriter.PrettyPrint = true;
				SaveObjectivesToJson().ToJson(jwriter);
				writer.Flush();
			}

			using (TextWriter writer = new StreamWriter(Path.Combine(folder, "Journal"), false))
			{
				JsonWriter jwriter = new JsonWriter(writer);
				jwriter.PrettyPrint = true;
				SaveJournalToJson().ToJson(jwriter);
				writer.Flush();
			}
			using (TextWriter writer = new StreamWriter(Path.Combine(folder, "Scenario"), false))
			{
				JsonWriter jwriter = new JsonWriter(writer);
				jwriter.PrettyPrint = true;
				Scenario.SaveToJson().ToJson(jwriter);
				writer.Flush();
			}
			using (TextWriter writer = new StreamWriter(Path.Combine(folder, "Tutorial"), false))
			{
				JsonWriter jwriter = new JsonWriter(writer);
				jwriter.PrettyPrint = true;
				Tutorial.SaveToJson().ToJson(jwriter);
				writer.Flush();
			}
			using (TextWriter writer = new StreamWriter(Path.Combine(folder, "ObjectivesLocations"), false))
			{
				JsonWriter jwriter = new JsonWriter(writer);
				jwriter.PrettyPrint = true;
				Map.SaveToJson().ToJson(jwriter);
				writer.Flush();
			}
			using (TextWriter writer = new StreamWriter(Path.Combine(folder, "MapLocationReplacements"), false))
			{
				var jwriter = new JsonWriter(writer);
				jwriter.PrettyPrint = true;
				SaveMapLocationReplacementsToJson().ToJson(jwriter);
				writer.Flush();
			}

			using (TextWriter writer = new StreamWriter(Path.Combine(folder, "Profile"), false))
			{
				JsonWriter jwriter = new JsonWriter(writer);
				jwriter.PrettyPrint = true;
				SaveToJson().ToJson(jwriter);
				writer.Flush();
			}
			using (TextWriter writer = new StreamWriter(Path.Combine(folder, "Options"), false))
			{
				JsonWriter jwriter = new JsonWriter(writer);
				jwriter.PrettyPrint = true;
				SaveOptionsToJson().ToJson(jwriter);
				writer.Flush();
			}

			// The marker is deleted only after every file above has been written and closed.
			File.Delete(saveInProgressMarkerFilePath);
		}

		/// <summary>
		/// Name, Inventory, CurrentLocation, CurrentChapter and Difficulty are required;
		/// CurrentCloseUpLocation and FireResistanceActive are optional. An unknown Difficulty name
		/// makes Enum.Parse throw, and LoadProfiles catches that.
		/// </summary>
		public void LoadFromJson(JsonData data)
		{
			Name = data["Name"].ToString();
			inventoryData = data["Inventory"];
			LoadedCurrentLocationID = data["CurrentLocation"].ToString();
			LoadedCurrentCloseUpLocationID = string.Empty;

			if (data.Exists("CurrentCloseUpLocation"))
				LoadedCurrentCloseUpLocationID = data["CurrentCloseUpLocation"].ToString();

			CurrentChapter = data["CurrentChapter"].AsInt32();
			FireResistanceActive = data.AsBool("FireResistanceActive", false);
			Difficulty = (DifficultyMode)Enum.Parse(typeof(DifficultyMode), data["Difficulty"].ToString());
		}

		/// <summary>
		/// The three volumes are required; FullScreen defaults to true and SystemCursor to false.
		/// </summary>
		public void LoadOptionsFromJson(JsonData data)
		{
			MusicVolume = (data["MusicVolume"].AsSingle());
			SoundVolume = (data["SoundVolume"].AsSingle());
			DialogueVolume = (data["DialogueVolume"].AsSingle());
			FullScreen = data.AsBool("FullScreen", true);
			SystemCursor = data.AsBool("SystemCursor", false);
		}

		/// <summary>
		/// Inventory comes from the live Inventory once the profile is loaded, otherwise from the
		/// raw inventoryData, otherwise an empty array. So saving an unloaded profile keeps what
		/// was read. A loaded profile with no current location writes no CurrentLocation key.
		/// </summary>
		public JsonData SaveToJson()
		{
			JsonData data = new JsonData();
			data["Name"] = Name;
			if (IsLoaded)
			{
				data["Inventory"] = Inventory.SaveToJson();
			}
			else if (inventoryData != null)
			{
				data["Inventory"] = inventoryData;
			}
			else
			{
				data["Inventory"] = new JsonData(JsonType.Array);
			}
			data["CurrentChapter"] = CurrentChapter;
			if (CurrentLocation != null)
			{
				data["CurrentLocation"] = CurrentLocation.ID;
			}
			else if (!IsLoaded)
			{
				data["CurrentLocation"] = LoadedCurrentLocationID;
			}
			if (CurrentCloseUpLocation != null)
			{
				data["CurrentCloseUpLocation"] = CurrentCloseUpLocation.ID;
			}
			else if (!IsLoaded && !string.IsNullOrEmpty(LoadedCurrentCloseUpLocationID))
			{
				data["CurrentCloseUpLocation"] = LoadedCurrentCloseUpLocationID;
			}
			data["FireResistanceActive"] = FireResistanceActive;
			data["Difficulty"] = Difficulty.ToString();
			return data;
		}

		public JsonData SaveOptionsToJson()
		{
			JsonData data = new JsonData();
			data["MusicVolume"] = MusicVolume;
			data["SoundVolume"] = SoundVolume;
			data["DialogueVolume"] = DialogueVolume;
			data["FullScreen"] = FullScreen;
			data["SystemCursor"] = SystemCursor;
			return data;
		}

		/// <summary>
		/// KeepActiveCloseUp runs on the old location before the close-up is cleared.
		/// CurrentCloseUpLocationChanged then fires before CurrentLocationChanged, and game.data
		/// and a full save follow. locationName must be a loaded location ID.
		/// </summary>
		public void GoToLocation(string locationName)
		{
			if (CurrentLocation != null)
				CurrentLocation.KeepActiveCloseUp();
			CurrentCloseUpLocation = null;
			CurrentLocation = locations[locationName];
			SaveGameData();
			// When travelling to another location - auto save progress.
			Save();
		}

		/// <summary>
		/// Only opens the close-up and notifies; unlike GoToLocation, nothing is saved.
		/// </summary>
		public void CloseUpLocation(string locationName)
		{
			CurrentCloseUpLocation = locations[locationName];
		}
	}
}
