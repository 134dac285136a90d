/*
 * Scans Assets/Resources for images, video, audio, animations, widgets and location files, records
 * which files refer to which resources, and works out which images, video and audio are used only
 * by the locations listed in SecondHourLocations.txt. The constructor collects the file list, each
 * location's Game directory and the listed ids. Run fills the usage map from animation, widget and
 * location JSON and from the current player's scenario, then writes git mv commands for each
 * qualifying file into SecondHour.txt. The usage map is shared state that every later query reads,
 * so PopulateResourceUsers has to run before any of them.
 */
using System;
using UnityEditor;
using UnityEngine;

using System.Collections.Generic;

using System.IO;
using LitJson;

using FlatFramework;

using HOGFramework.model;
using HOGFramework.model.entity;
using HOGFramework.model.entity.inputbehaviour;
using HOGFramework.model.scenario;
using HOGFramework.model.scenario.action;
using HOGFramework.model.scenario.reaction;

namespace Utilities.SecondHourExtractor
{
  public class SecondHourExtractor
  {
    /// <summary>
    /// Every matching file under Assets/Resources, grouped by file mask, as paths starting with
    /// "Assets/Resources". These paths are also the keys used in resourceUsers.
    /// </summary>
    private readonly List<string> fileUrls;
    
    /// <summary>
    /// Maps a resource path to the set of files that refer to it. The set ignores a repeated
    /// reference. Entries are created on first lookup, so even read-only queries add empty sets.
    /// </summary>
    private readonly Dictionary<string, HashSet<string>> resourceUsers = new Dictionary<string, HashSet<string>>();

    /// <summary>
    /// Maps a location file path to "Assets/Resources/Game/&lt;id&gt;/". It holds only locations
    /// whose directory exists.
    /// </summary>
    private readonly Dictionary<string, string> locationDirectories;
    
    /// <summary>
    /// The listed location ids, kept in file order for Run.
    /// </summary>
    private readonly List<string> secondHourLocationIds;
    /// <summary>
    /// The same ids as a set, for the per-file lookups in IsStrictlySecondHourResource.
    /// </summary>
    private readonly HashSet<string> secondHourLocationsSet;

    private SecondHourExtractor()
    {
      // This must come first, because GetLocationDirectories reads fileUrls.
      fileUrls = GetFileUrls();
      locationDirectories = GetLocationDirectories();
      // Every line of the file becomes one id exactly as read, including blank lines and any
      // surrounding spaces. The relative path is resolved against the working directory.
      secondHourLocationIds = LoadSecondHourLocationList();
      secondHourLocationsSet = new HashSet<string>(secondHourLocationIds);
    }
    
    private List<string> GetFileUrls()
    {
      List<string> result = new List<string>();

      string[] fileMasks =
      {
        "*.png",    "*.jpg",  "*.ogg",     "*.ogv",
        "*.ani",    "*.locani",   "*.loc.txt",    "*.wgt"
      };

      // Each mask is searched through all subdirectories, and the results are appended in mask
      // order.
      foreach (string fileMask in fileMasks)
        result.AddRange(Directory.GetFiles("Assets/Resources", fileMask, SearchOption.AllDirectories));
      
      return result;
    }
    
    private List<string> LoadSecondHourLocationList()
    {
      List<string> result = new List<string>();
      
      using (TextReader textReader = new StreamReader("SecondHourLocations.txt"))
      {
        string locationId;
        while ((locationId = textReader.ReadLine()) != null)
          result.Add(locationId);
      }
      
      return result;
    }
    
    private Dictionary<string, string> GetLocationDirectories()
    {
      Dictionary<string, string> result = new Dictionary<string, string>();
      
      foreach (string fileUrl in fileUrls)
      {
        if (!fileUrl.EndsWith(".loc.txt"))
          continue;
        
        // The id is the file name without ".loc.txt", e.g. "Assets/Resources/Game/Hall.loc.txt"
        // gives "Hall".
        string locationId = Path.GetFileName(fileUrl).Replace(".loc.txt", string.Empty);
        
        using (TextReader textReader = new StreamReader(fileUrl))
        {
          JsonData locationData = JsonMapper.ToObject(textReader);
          
          string fileId = locationData["ID"].ToString();
          fileId = locationId;
          
          string location_directory = string.Format("Assets/Resources/Game/{0}/", fileId);
          
          // A location with no folder of its own gets no entry, so Run never moves files on its
          // behalf.
          if (!Directory.Exists(location_directory))
            continue;
          
          result.Add(fileUrl, location_directory);
        }
      }
      
      return result;
    }
    
    /// <summary>
    /// Get-or-create, so callers always get a live set. It is also what adds the empty entries
    /// mentioned above.
    /// </summary>
    private HashSet<string> GetResourceUsers(string url)
    {
      if (!resourceUsers.ContainsKey(url))
        resourceUsers.Add(url, new HashSet<string>());
      return resourceUsers[url];
    }
    
    /// <summary>
    /// Records userUrl as a user of a resource given relative to Resources. A null or empty URL is
    /// ignored. The URL is converted to the application-folder-relative form, and doubled slashes
    /// are collapsed, so the key matches the fileUrls entries.
    /// </summary>
    private void AddEditorResourceUser(string editorResourceUrl, string userUrl)
    {
      if (string.IsNullOrEmpty(editorResourceUrl))
        return;
      
      editorResourceUrl = FlatFramework.Utils.UrlConvert(
        editorResourceUrl,
        UrlType.ResourcesRelative,
        UrlType.ApplicationFolderRelative);

      editorResourceUrl = editorResourceUrl.Replace("//", "/");
      
      GetResourceUsers(editorResourceUrl).Add(userUrl);
    }
    
    /// <summary>
    /// A LivePicture channel records every value of its GfxURL object, and a LiveAudio channel
    /// every value of its AudioURL object. Each is recorded as used by the animation file itself.
    /// </summary>
    private string[] PopulateAnimationChannelUsages(string animationUrl, JsonData data)
    {
      List<string> result = new List<string>();
      
      if (data["ClassId"].ToString() == "LivePicture" && data.Exists("GfxURL"))
      {
        JsonData gfxUrlData = data["GfxURL"];
        foreach (string gfxIndexStr in gfxUrlData.GetNames())
        {
          AddEditorResourceUser(gfxUrlData[gfxIndexStr].ToString(), animationUrl);
        }
      }
      
      if (data["ClassId"].ToString() == "LiveAudio" && data.Exists("AudioURL"))
      {
        JsonData gfxUrlData = data["AudioURL"];
        foreach (string gfxIndexStr in gfxUrlData.GetNames())
        {
          AddEditorResourceUser(gfxUrlData[gfxIndexStr].ToString(), animationUrl);
        }
      }
      
      return result.ToArray();
    }
    
    private void PopulateAnimationFileUsages(string animationUrl)
    {
      using (TextReader textReader = new StreamReader(animationUrl))
      {
        JsonData animationData = JsonMapper.ToObject(textReader);
        
        JsonData channels = animationData["Channel"];

        // "Channel" may be an array of channels or a single channel object, and both forms are
        // handled.
        if (channels.IsArray)
        {
          for (int index = 0; index < channels.Count; ++index)
            PopulateAnimationChannelUsages(animationUrl, channels[index]);
        }
        
        else 
        {
          PopulateAnimationChannelUsages(animationUrl, channels);
        }
      }
    }
    
    /// <summary>
    /// Records graphics and animations named by known widget classes. It walks the nested "Widget"
    /// arrays recursively and credits every reference to the top-level .wgt file. A node without
    /// ClassName is logged and returns early, so its children are not scanned.
    /// </summary>
    private void PopulateWidgetUsages(string widgetUrl, JsonData data)
    {
      if (!data.Exists("ClassName"))
      {
        Debug.Log(string.Format("Strange widget in {0}", widgetUrl));
        Debug.Log(data.ToJson());
        return;
      }
      
      if (data["ClassName"].ToString() == "TGPicture")
        AddEditorResourceUser(data["GfxURL"].ToString(), widgetUrl);
      
      if (data["ClassName"].ToString() == "TGCheckBox")
      {
        AddEditorResourceUser(data["CheckedUpGfxURL"].ToString(), widgetUrl);
        AddEditorResourceUser(data["CheckedOverGfxURL"].ToString(), widgetUrl);
        AddEditorResourceUser(data["CheckedDownGfxURL"].ToString(), widgetUrl);
        
        AddEditorResourceUser(data["UncheckedUpGfxURL"].ToString(), widgetUrl);
        AddEditorResourceUser(data["UncheckedOverGfxURL"].ToString(), widgetUrl);
        AddEditorResourceUser(data["UncheckedDownGfxURL"].ToString(), widgetUrl);
      }
      
      if (data["ClassName"].ToString() == "TGButton")
      {
        AddEditorResourceUser(data["UpGfxURL"].ToString(), widgetUrl);
        AddEditorResourceUser(data["OverGfxURL"].ToString(), widgetUrl);
        AddEditorResourceUser(data["DownGfxURL"].ToString(), widgetUrl);
        AddEditorResourceUser(data["DisabledGfxURL"].ToString(), widgetUrl);
      }
      
      if (data["ClassName"].ToString() == "TGProgressBar")
      {
        // A progress bar points at an animation file, so an animation can itself be a resource
        // with users.
        AddEditorResourceUser(data["AnimationURL"].ToString(), widgetUrl);
      }

      if (data["ClassName"].ToString() == "TGSlidingPanel")
      {
        AddEditorResourceUser(data["GfxURL"].ToString(), widgetUrl);
      }
      
      if (data.Exists("Widget"))
      {
        for (int index = 0; index < data["Widget"].Count; ++index)
          PopulateWidgetUsages(widgetUrl,  data["Widget"][index]);
      }
    }
    
    private void PopulateWidgetFileUsages(string fileUrl)
    {
      using (TextReader textReader = new StreamReader(fileUrl))
      {
        JsonData widgetData = JsonMapper.ToObject(textReader);
      
        PopulateWidgetUsages(fileUrl, widgetData);
      }
    }
    
    /// <summary>
    /// Records everything a location file refers to, all credited to the location file itself. This
    /// covers each entity's location graphic, its Pickable graphics and its inventory graphic, plus
    /// the location's looped sfx and music. Because these chains end at a .loc.txt,
    /// IsStrictlySecondHourResource can stop there.
    /// </summary>
    private void PopulateLocationFileUsages(string locationUrl)
    {
      using (TextReader textReader = new StreamReader(locationUrl))
      {
        JsonData locationData = JsonMapper.ToObject(textReader);
        
        if (locationData.Exists("Entities"))
        {
          JsonData entitiesData = locationData["Entities"];
          for (int i = 0; i < entitiesData.Count; ++i)
          {
            // The entity is built with no owning location and is used only to read its appearances
            // after LoadFromJson.
            Entity entity = new Entity((Location) null);
            entity.LoadFromJson(entitiesData[i]);
            
            if (entity.LocationAppearence != null)
            {
              AddEditorResourceUser(entity.LocationAppearence.GraphicsURL, locationUrl);
              
              if (entity.LocationAppearence.Performance != null)
              {
                foreach (InputBehaviour inputBehaviour in entity.LocationAppearence.Performance.InputBehaviours)
                {
                  if (inputBehaviour is PickableInputBehaviour)
                    AddEditorResourceUser(((PickableInputBehaviour) inputBehaviour).GraphicsURL, locationUrl);
                }
              }
            }
            
            if (entity.InventoryAppearence != null)
            {
              AddEditorResourceUser(entity.InventoryAppearence.GraphicsURL, locationUrl);
            }
          }
        }

        if (locationData.Exists("LoopedSfxURL"))
        {
          AddEditorResourceUser(locationData["LoopedSfxURL"].ToString(), locationUrl);
        }
        
        if (locationData.Exists("MusicURL"))
        {
          AddEditorResourceUser(locationData["MusicURL"].ToString(), locationUrl);
        }
      }
    }
    
    private string LocationIdToUrl(string id)
    {
      // Builds the same key form as fileUrls, e.g. "Hall" gives
      // "Assets/Resources/Game/Hall.loc.txt".
      return string.Format("Assets/Resources/Game/{0}.loc.txt", id);
    }

    /// <summary>
    /// A MouseDown action resolves to the clicked entity's location, and an EnterLocation action to
    /// the entered location. For any other action the error is logged, and the path is still built
    /// with an empty id part.
    /// </summary>
    private string GetScenarioItemLocationUrl(ScenarioItem item)
    {
      MouseDown mouseDownAction = item.Action as MouseDown;
      EnterLocation enterLocationAction = item.Action as EnterLocation;

      string locationId = null;
      
      if (mouseDownAction != null)
        locationId = mouseDownAction.Entity.Location.ID;
      
      if (enterLocationAction != null)
        locationId = enterLocationAction.Location.ID;

      if (string.IsNullOrEmpty(locationId))
        Debug.LogError("!uefjhefhg!");
      
      return LocationIdToUrl(locationId);
    }
    
    /// <summary>
    /// Credits scenario sounds to locations. Cue music and sound reactions go to the location of
    /// their item's action, and SetSounds goes to the location the reaction names.
    /// Player.currentPlayer and its Scenario must already be loaded when the menu item runs.
    /// </summary>
    private void PopulateResourceUsersFromScenario()
    {
      Scenario scenario = Player.currentPlayer.Scenario;
      
      foreach (ScenarioItem item in scenario.Items)
      {
        foreach (PlayCueMusic playCueMusicReaction in item.GetSpecificReactions<PlayCueMusic>())
        {
          AddEditorResourceUser(playCueMusicReaction.URL, GetScenarioItemLocationUrl(item));
        }
        
        foreach (PlaySound playSoundReaction in item.GetSpecificReactions<PlaySound>())
        {
          AddEditorResourceUser(playSoundReaction.URL, GetScenarioItemLocationUrl(item));
        }
        
        foreach (SetSounds setSoundsReaction in item.GetSpecificReactions<SetSounds>())
        {
          AddEditorResourceUser(setSoundsReaction.SfxURL, LocationIdToUrl(setSoundsReaction.Location.ID));
          AddEditorResourceUser(setSoundsReaction.MusicURL, LocationIdToUrl(setSoundsReaction.Location.ID));
        }
      }
    }
    
    /// <summary>
    /// Every file-based usage is gathered first, then the scenario's. Both must finish before any
    /// classification or listing reads the map.
    /// </summary>
    private void PopulateResourceUsers()
    {
      foreach (string url in fileUrls)
      {
        if (url.EndsWith(".ani"))
          PopulateAnimationFileUsages(url);
        
        if (url.EndsWith(".locani"))
          PopulateAnimationFileUsages(url);
        
        if (url.EndsWith(".wgt"))
          PopulateWidgetFileUsages(url);
        
        if (url.EndsWith(".loc.txt"))
          PopulateLocationFileUsages(url);
      }
      
      PopulateResourceUsersFromScenario();
    }
    
    /// <summary>
    /// A location file qualifies exactly when its id is listed. Any other file qualifies only if it
    /// has at least one user and every user qualifies, checked recursively. Example: a .png used
    /// only by an .ani, which is used only by a listed location, is true. If that .ani also has a
    /// .wgt user, the result is false, because the .wgt has no users.
    /// </summary>
    private bool IsStrictlySecondHourResource(string fileUrl)
    {
      if (fileUrl.EndsWith(".loc.txt"))
      {
        string locationId = Path.GetFileName(fileUrl).Replace(".loc.txt", string.Empty);
        return secondHourLocationsSet.Contains(locationId);
      }
      
      var users = GetResourceUsers(fileUrl);
      
      // A resource nobody refers to is never treated as second-hour only.
      if (users.Count == 0)
        return false;
      
      var result = true;
      foreach (string user in users)
      {
        result &= IsStrictlySecondHourResource(user);
        // The first user that does not qualify settles the result, so the remaining users are not
        // checked.
        if (!result)
          break;
      }
      return result;
    }

    /// <summary>
    /// Writes to Remove.txt, and logs, each .ogg under Assets/Resources/Music that has no recorded
    /// users. Among the listed extensions only .ogg passes the later check. The usage map must
    /// already be filled.
    /// </summary>
    private void ListResourceWithoutUsers()
    {
      HashSet<string> extensions = new HashSet<string>()
      {
        ".png", ".jpg", ".ogv", ".ogg"
      };
      
      HashSet<string> directoriesForRemove = new HashSet<string>(locationDirectories.Values);
      
      using (TextWriter textWriter = new StreamWriter("Remove.txt"))
      {
        foreach (string url in fileUrls)
        {
          string extension = Path.GetExtension(url);
          
          if (!extensions.Contains(extension))
            continue;
          
          string directory = Path.GetDirectoryName(url) + "/";
          
          if (!url.StartsWith("Assets/Resources/Music"))
            continue;
    
          if (extension != ".ogg")
            continue;
            
          if (GetResourceUsers(url).Count == 0)
          {
            Debug.Log(url);
            textWriter.WriteLine(url);
          }
        }
      }
    }
    
    /// <summary>
    /// Logs every file under Assets/Resources/Music, followed by each of its users on its own
    /// indented line.
    /// </summary>
    public void ListMusicUsers()
    {
      foreach (string url in fileUrls)
      {
        if (!url.StartsWith("Assets/Resources/Music"))
          continue;
        
        string result = url;
        foreach (string user in GetResourceUsers(url))
        {
          result += "\n    " + user;
        }
        
        Debug.Log(result);
      }
    }
    
    public void Run()
    {
      // Fills the usage map that IsStrictlySecondHourResource reads further down.
      PopulateResourceUsers();
      
      HashSet<string> extensions = new HashSet<string>()
      {
        ".png", ".jpg", ".ogv", ".ogg"
      };
      
      HashSet<string> directoriesForRemove = new HashSet<string>();
      
      // Collects the Game directories of the listed locations. Ids that have no location file or
      // no folder are skipped.
      foreach (string locationId in secondHourLocationIds)
      {
        string location_key = "Assets/Resources/Game/" + locationId + ".loc.txt";
        
        if (locationDirectories.ContainsKey(location_key))
        {
          directoriesForRemove.Add(locationDirectories[location_key]);
        }
      }
      

      using (TextWriter textWriter = new StreamWriter("SecondHour.txt"))
      {
        long totalSize = 0L;

        foreach (string url in fileUrls)
        {
          string extension = Path.GetExtension(url);
          
          // Only images, video and audio are moved. Animations, widgets and locations stay in
          // place.
          if (!extensions.Contains(extension))
            continue;
          
          bool isRemovable = IsStrictlySecondHourResource(url);
          
          if (isRemovable)
          {
            // Climbs up to the location folder just below Game. With forward-slash paths,
            // "Assets/Resources/Game/Hall/Props/lamp.png" becomes "Assets/Resources/Game/Hall",
            // then "/" is appended. A file outside Game, or directly inside it, keeps its own path
            // plus "/", which never matches, so it is skipped.
            string directory = url;
            while (directory.StartsWith("Assets/Resources/Game") &&
                   Path.GetDirectoryName(directory) != "Assets/Resources/Game")
              directory = Path.GetDirectoryName(directory);
            
            directory = directory + "/";
            // A file that qualifies as second-hour but lies outside a listed location's folder is
            // left where it is.
            if (!directoriesForRemove.Contains(directory))
              continue;

            Debug.Log(url);
            FileInfo fileInfo = new FileInfo(url);
            // Running total, in bytes, of the files selected for moving. It is logged when the
            // loop ends.
            totalSize += fileInfo.Length;

            // The written paths assume this result is relative to Resources. It is placed after
            // both "Assets/Resources/" and "Assets/Bundles/Generic.2/".
            string bundleUrl = FlatFramework.Utils.UrlConvert(
              url,
              UrlType.ApplicationFolderRelative,
              UrlType.ResourcesRelative);

            // git mv needs the target folder to exist, so it is created now, from the unescaped
            // path.
            Directory.CreateDirectory(Path.GetDirectoryName(string.Format("Assets/Bundles/Generic.2/{0}", bundleUrl)));
            // Spaces are escaped for the shell, e.g. "Game/Old Hall/a.png" becomes "Game/Old\
            // Hall/a.png".
            bundleUrl = bundleUrl.Replace(" ", "\\ ");
            textWriter.WriteLine(string.Format("git mv Assets/Resources/{0} Assets/Bundles/Generic.2/{0}", bundleUrl));
            // The .meta file moves with its asset so Unity keeps the asset's identity.
            textWriter.WriteLine(string.Format("git mv Assets/Resources/{0}.meta Assets/Bundles/Generic.2/{0}.meta", bundleUrl));
          }
        }

        Debug.Log(totalSize);
      }
    }

    /// <summary>
    /// Unity editor menu entry. Each run uses a new extractor, so no usage data carries over
    /// between runs.
    /// </summary>
    [MenuItem("HOG/Second Hour/Extract")]
    public static void Extract()
    {
      SecondHourExtractor extractor = new SecondHourExtractor();
      
      extractor.Run();
    }
  }
}
