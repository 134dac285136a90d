/*
 * Shows the world map, split into seven chapters, and lets the player travel by clicking a visited
 * location. A static table that maps objective IDs to locations is filled by LoadFromJson and
 * written back by SaveToJson. Start wires the widgets and calls UpdateChapter, which clouds the
 * locked chapters and gives each location point an icon for its state. Hovering a point fills the
 * thumbnail preview, and clicking a visited point closes the map and moves the player there.
 * Instance is set in Start and cleared in Close, so at most one map opens through Show.
 */
using FlatFramework;
using HOGFramework;
using HOGFramework.model;
using LitJson;
using System.Collections.Generic;
using UnityEngine;

public class Map : Window
{
	protected override string WindowURL { get { return "Map/Map.wgt"; } }
	protected override string WidgetName { get { return "Map"; } }
	protected override bool BlocksLossFocusHandler { get { return true; } }

	/// <summary>
	/// UpdateChapter picks these icons in priority order: the current location first, then a new
	/// objective's location, then unvisited or visited.
	/// </summary>
	private const string ICO_URL_CURRENT = "Map/Ico03.png";
	private const string ICO_URL_OBJECTIVE = "Map/Ico01.png";
	private const string ICO_URL_UNDISCOVERED = "Map/Ico02.png";
	private const string ICO_URL_AVAILABLE = "Map/Ico05.png";
	
	private const string EMPTY_VIEW_FINDER_LABEL = "View finder";

	const float speed = 2.0f;
	
	bool hudVisibility;
	
	/// <summary>
	/// Assigned in Start; the hover handlers dereference it, so they depend on Start having run.
	/// </summary>
	Widget thumbnailContainer;
	
	/// <summary>
	/// Shared by every map and null until LoadFromJson runs; UpdateChapter and SaveToJson read it
	/// without a null check, so LoadFromJson must be called first.
	/// </summary>
	public static Dictionary<string, string> ObjectiveToLocationMap;
	
	/// <summary>
	/// Replaces the table's contents. A missing ID or Location becomes an empty string, and a
	/// repeated ID makes Dictionary.Add throw, which stops the load with only the earlier entries
	/// kept.
	/// </summary>
	public static void LoadFromJson(JsonData data)
	{
		if (ObjectiveToLocationMap == null)
		{
			ObjectiveToLocationMap = new Dictionary<string, string>();
		}

		ObjectiveToLocationMap.Clear();

		for (int i = 0; i < data["Objectives"].Count; ++i)
			ObjectiveToLocationMap.Add(data["Objectives"][i].AsString("ID", string.Empty), data["Objectives"][i].AsString("Location", string.Empty));
	}

	/// <summary>
	/// Writes the same shape that LoadFromJson reads: an object whose "Objectives" array holds one
	/// {ID, Location} object per entry, in dictionary order.
	/// </summary>
	public static JsonData SaveToJson()
	{
		JsonData jData = new JsonData(JsonType.Object);
		JsonData jObjectives = new JsonData(JsonType.Array);
		jData["Objectives"] = jObjectives;
		
		foreach(KeyValuePair<string, string> pair in ObjectiveToLocationMap)
		{
			JsonData jValue = new JsonData();
			jValue["ID"] = pair.Key;
			jValue["Location"] = pair.Value;
			jObjectives.Add(jValue);
		}
			
		return jData;
	}

    /// <summary>
    /// The point the mouse last entered; OnPointMouseLeave checks it so that leaving an older point
    /// cannot blank the preview of the newer one.
    /// </summary>
    private Widget currPoint;

	void UpdateChapter()
	{
		// Only objectives in the New state that have a mapped location are collected, so those
		// points get the objective icon.
		List<string> objectiveLocations = new List<string>();
		
		// mark Objectives locations
		foreach (PlayerObjective objective in Player.currentPlayer.Objectives)
		{
			if (PlayerObjective.ObjectiveState.New == objective.State && ObjectiveToLocationMap.ContainsKey(objective.ID))
				objectiveLocations.Add(ObjectiveToLocationMap[objective.ID]);
		}
		
		GetWidgetByPath("Map/Chapters").allowMouse = false;
		
		// Chapters run from 0 to 6. The P and Current marks use the zero-based index, while
		// Points, Clouds and Back use i+1 with two digits, so i=0 reads "01".
		for (int i = 0; i <= 6; ++i)
		{
			Widget chapterNumberMark = GetWidgetByPath(string.Format("Map/Chapters/P{0}", i));
			Widget chapterCurrentMark = GetWidgetByPath(string.Format("Map/Chapters/Current{0}", i));
			
			if (i <= 6)
			{
				Widget points = GetWidgetByPath(string.Format("Map/Points/{0:00}", (i + 1)));
				Widget cloud = GetWidgetByPath(string.Format("Map/Clouds/{0:00}", (i + 1)));
				Widget back = GetWidgetByPath(string.Format("Map/Back/{0:00}", (i + 1)));
				
				// A chapter is clouded if it lies beyond the current chapter, or if it is chapter
				// 0 once the player has passed it. With CurrentChapter=2, chapters 0 and 3 to 6
				// are clouded and only 1 and 2 show points.
				cloud.Active = i > Player.currentPlayer.CurrentChapter || (i == 0 && Player.currentPlayer.CurrentChapter > 0);
				back.Active  = ! cloud.Active;
				points.Active = ! cloud.Active;

				points.alphaHitTest = true;


				if (points.Active)
				{
					// GetComponentsInChildren returns every descendant, so the parent check below
					// keeps only the direct children of the points widget.
					Image[] images = points.gameObject.GetComponentsInChildren<Image>();

					foreach (Image point in images)
					{
						
						if (point.gameObject.transform.parent != points.transform)
							continue;
						
						point.allowMouse = true;
			
						// The point's widget name is mapped to a location ID by the player; the
						// value "#hide" removes the point.
						string anchorLocationName = Player.currentPlayer.GetMapLocationReplacement(point.name);
						
						if (anchorLocationName == "#hide")
						{
							point.allowMouse = false;
							point.Active = false;
						}
						else if (anchorLocationName == Player.currentPlayer.CurrentLocation.ID)
				        {
					        point.Body = Body.GetByUrl(ICO_URL_CURRENT).GetComponent<Body>();
				        }
				        else if (objectiveLocations.Contains(anchorLocationName))
				        {
					        point.Body = Body.GetByUrl(ICO_URL_OBJECTIVE).GetComponent<Body>();
				        }
				        else if (Player.currentPlayer.Locations.ContainsKey(anchorLocationName))
				        {
					        if (!Player.currentPlayer.Locations[anchorLocationName].IsVisited)
					        {
						        point.Body = Body.GetByUrl(ICO_URL_UNDISCOVERED).GetComponent<Body>(); 
					        }
					        else 
					        {
						        point.Body = Body.GetByUrl(ICO_URL_AVAILABLE).GetComponent<Body>();
					        }
				        }
				        else 
				        {
					        point.Active = false;
					        point.allowMouse = false;
				        }
					
						// Handlers are set on every direct child, including points just hidden
						// above.
						point.OnMouseEnter = OnPointMouseEnter;
						point.OnMouseLeave = OnPointMouseLeave;
						point.OnMouseDown = OnPointMouseDown;
					}
				}
			}
			
			// Only the current chapter gets its current mark; later chapter numbers are drawn at
			// 25% alpha.
			chapterCurrentMark.Active = (i == Player.currentPlayer.CurrentChapter);

			chapterNumberMark.color.a = (i > Player.currentPlayer.CurrentChapter) ? 0.25f : 1.0f;	
			
			chapterNumberMark.CustomUpdate();
			chapterCurrentMark.CustomUpdate();
		}
	}
	

	public void ShowPoint(string name)
	{
	}
	

    public void HideCloud(int number)
    {
    }

	/// <summary>
	/// Records the hovered point. Only a visited location gets a preview, which loads
	/// Map/Thumbs/&lt;locationId&gt;.png and shows the location's caption.
	/// </summary>
	void OnPointMouseEnter(Widget sender, Vector2 localPosition)
    {
        currPoint = sender;
		
		string locationId = Player.currentPlayer.GetMapLocationReplacement(sender.name);
		
		if (Player.currentPlayer.Locations.ContainsKey(locationId) 
			&& Player.currentPlayer.Locations[locationId].IsVisited)
		{
			
			(thumbnailContainer.GetWidgetByPath("Picture") as Image).Body = Body.GetByUrl(string.Format("Map/Thumbs/{0}.png", locationId)).GetComponent<Body>();
			
			Debug.Log(locationId);

            if (Player.currentPlayer.Locations.ContainsKey(locationId))
            {

                (thumbnailContainer.GetWidgetByPath("Label") as Label).Text = Player.currentPlayer.Locations[locationId].Caption;
            }
            else
            {
                (thumbnailContainer.GetWidgetByPath("Label") as Label).Text = EMPTY_VIEW_FINDER_LABEL;
            }
            thumbnailContainer.CustomUpdate();
		}
	}
	
	/// <summary>
	/// Resets the preview only if the sender is still the point that was last entered.
	/// </summary>
	void OnPointMouseLeave(Widget sender, Vector2 localPosition)
    {
        if (currPoint != sender)
            return;
		
		(thumbnailContainer.GetWidgetByPath("Picture") as Image).Body = null;
        (thumbnailContainer.GetWidgetByPath("Label") as Label).Text = EMPTY_VIEW_FINDER_LABEL;
		thumbnailContainer.CustomUpdate();
	}
	
	/// <summary>
	/// Only a visited location reacts. The map closes first, which also re-activates the HUD map
	/// button, and then the player travels unless already at that location.
	/// </summary>
	void OnPointMouseDown(Widget sender, Vector2 localPosition, MouseButton mouseButton)
	{
		string locationId = Player.currentPlayer.GetMapLocationReplacement(sender.name);
		if (Player.currentPlayer.Locations.ContainsKey(locationId) 
			&& Player.currentPlayer.Locations[locationId].IsVisited)
		{
			Close();
		
			if (Player.currentPlayer.Locations.ContainsKey(locationId)  && Player.currentPlayer.CurrentLocation.ID != locationId)
			{	
                Player.currentPlayer.GoToLocation(locationId);
			}
		}
	}
	
	void OnBtnCloseMouseDown(Widget sender, Vector2 localPosition, MouseButton mouseButton)
	{
		Close();
	}
	
	public static Map Instance;
	
	public override void CustomUpdate()
	{
		base.CustomUpdate();
		
		// When the config's "Cheats" flag is on, keys 0 to 6 set the current chapter directly and
		// redraw the map. Only the first matching key is handled each frame.
		if (Input.GetKeyDown(KeyCode.Alpha0) && Config.Data.AsBool("Cheats", false))
		{
			Player.currentPlayer.CurrentChapter = 0;
			UpdateChapter();
		}
		else if (Input.GetKeyDown(KeyCode.Alpha1) && Config.Data.AsBool("Cheats", false))
		{
			Player.currentPlayer.CurrentChapter = 1;
			UpdateChapter();
		}
		else if (Input.GetKeyDown(KeyCode.Alpha2) && Config.Data.AsBool("Cheats", false))
		{
			Player.currentPlayer.CurrentChapter = 2;
			UpdateChapter();
		}
		else if (Input.GetKeyDown(KeyCode.Alpha3) && Config.Data.AsBool("Cheats", false))
		{
			Player.currentPlayer.CurrentChapter = 3;
			UpdateChapter();
		}
		else if (Input.GetKeyDown(KeyCode.Alpha4) && Config.Data.AsBool("Cheats", false))
		{
			Player.currentPlayer.CurrentChapter = 4;
			UpdateChapter();
		}
		else if (Input.GetKeyDown(KeyCode.Alpha5) && Config.Data.AsBool("Cheats", false))
		{
			Player.currentPlayer.CurrentChapter = 5;
			UpdateChapter();
		}
		else if (Input.GetKeyDown(KeyCode.Alpha6) && Config.Data.AsBool("Cheats", false))
		{
			Player.currentPlayer.CurrentChapter = 6;
			UpdateChapter();
		}
	}
	
	/// <summary>
	/// Registers the instance, sets the pointer cursor, wires the close button, resets the preview
	/// to its empty label, and turns off mouse input on the clouds layer before building the
	/// chapters.
	/// </summary>
	public override void Start ()
	{
		base.Start ();
		
		Instance = this;
		CursorController.Cursor = GameController.Instance.CursorContainer[CursorType.Pointer];

		GetWidgetByPath("Map/BtnClose").OnMouseDown = OnBtnCloseMouseDown;

		thumbnailContainer = GetWidgetByPath("Map/Thumbnail");
		(thumbnailContainer.GetWidgetByPath("Picture") as Image).Body = null;
		(thumbnailContainer.GetWidgetByPath("Label") as Label).Text = EMPTY_VIEW_FINDER_LABEL;
		
		GetWidgetByPath("Map/Clouds").allowMouse = false;
		
		UpdateChapter();
	}
	
	/// <summary>
	/// Clears Instance so that a later Show can open a new map.
	/// </summary>
	public override void Close ()
	{
		base.Close ();
		
		Instance = null;
		
		GameController.Instance.hud.MapButton.OnActivate();
	}
	
	/// <summary>
	/// Does nothing while a map is already registered.
	/// </summary>
	public static void Show(Transform parentTransform)
	{
		if (Instance == null)
			 Map.Show<Map>(parentTransform);
	}
}
