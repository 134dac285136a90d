using System.Collections.Generic;
using UnityEngine;
using FlatFramework;
using HOGFramework;
using HOGFramework.Constants;
using HOGFramework.model;
using HOGFramework.model.location;
using HOGFramework.model.location.objective;
using HOGFramework.model.tutorial;
using Utils = FlatFramework.Utils;

// The controller of the game scene. It shows the player's current location and close-up (a LocationVC,
// PuzzleVC, CloseupVC or CloseupPuzzleVC each), owns the HUD and answers its buttons, keeps the
// objective panel of the HUD on the topmost location's current objective, and holds what the scene
// shares: the cursor and the entity on it, hints, the fade between locations, cutscenes, pick-up
// animations and announcers, the miss punishment, the tutorial pointer, music and ambience.
public class GameController : CustomMonoBehaviour
{
	private const float HintMinTime = 3f;            // seconds a text hint stays, at least
	private const float HintTimePerCharacter = 0.06f; // and this much more for each character

	public static GameController Instance { get; private set; }

	public HUD hud;

	private CursorController cursorController;
	private Body cursor;
	private EntityVC cursorEntityVC;
	private GameObject cursorEntityHolder;
	private EntityVC detachedEntityVC;

	private LocationVC locationVC;
	private LocationVC closeUpVC;
	private Location objectiveLocation;

	private HintLine hintLine;
	private float hintTimeLeft;
	private HintTargetContainer hintTargets;

	private ColoredRectangle fade;
	private bool missPunishmentPushed;
	private TutorialUI tutorialUI;

	private AudioClip music;
	private string ambientURL;
	private AudioManager.AudioEntry ambient;

	private readonly List<EntityAnnouncer> entityAnouncers = new List<EntityAnnouncer>();

	public GameController()
	{
		// Fade sets this back to black after each use, so a colour set here applies to the next
		// fade only.
		FadeColor = Color.black;
	}

	public bool BlockMouseInput { get; set; }

	// The colour the screen fades from when the next location is shown.
	public Color FadeColor { get; set; }

	public CursorContainer CursorContainer { get; private set; }

	public MissPunishment MissPunishment { get; private set; }

	public LocationObjectiveVC LocationObjectiveVC { get; private set; }

	public AnimationsContainer PickupAnimationsContainer { get; private set; }

	// The announcers of picked-up entities still on screen.
	public List<EntityAnnouncer> EntityAnouncers
	{
		get
		{
			// Destroyed announcers compare equal to null and are dropped on each read.
			entityAnouncers.RemoveAll(announcer => announcer == null);
			return entityAnouncers;
		}
	}

	// The cursor asked for (by reactions, the miss punishment); null is the plain pointer, or the pointer
	// with the entity when one is on the cursor.
	public Body Cursor
	{
		get { return cursor; }
		set { cursor = value; }
	}

	// The inventory entity on the cursor: its view leaves the inventory and follows the mouse.
	public EntityVC CursorEntityVC
	{
		get { return cursorEntityVC; }
		set
		{
			if (value == cursorEntityVC)
				return;
			// The entity already on the cursor goes back to the inventory before the new one takes
			// its place.
			if (cursorEntityVC != null)
				ResetCursor(true);
			cursorEntityVC = value;
			// The player's cursor entity is kept in step with the view.
			Player.currentPlayer.Cursor = value != null ? value.Entity : null;
			if (value != null)
			{
				// A view put back on the cursor is no longer detached, so UpdateCursor will not
				// destroy it.
				if (value == detachedEntityVC)
					detachedEntityVC = null;
				Utils.ControlledSetParentTransform(value, cursorEntityHolder.transform);
				if (value.InventoryAppearenceVC != null)
				{
					value.InventoryAppearenceVC.Active = true;
					// At the holder's origin the view moves with the mouse.
					value.InventoryAppearenceVC.position = Vector3.zero;
				}
				UpdateCursorEntityHolder();
			}
		}
	}

	// Takes the entity off the cursor, back to the inventory or not (it was used).
	public void ResetCursor(bool returnToInventory)
	{
		// Both are cleared first, so with no entity on the cursor only the player's cursor is
		// reset.
		EntityVC entityVC = cursorEntityVC;
		cursorEntityVC = null;
		Player.currentPlayer.Cursor = null;
		if (entityVC == null)
			return;

		if (LocationObjectiveVC != null)
		{
			// the inventory takes the view back into its cells on its next update
			Utils.ControlledSetParentTransform(entityVC, LocationObjectiveVC.ControlsContainer);
			LocationObjectiveVC.OnDetachFromCursor(entityVC.Entity, returnToInventory);
		}
		if (entityVC.InventoryAppearenceVC != null)
			entityVC.InventoryAppearenceVC.Active = false;
		// It stays tracked until it leaves the panel's container or its entity leaves the
		// inventory (see UpdateCursor).
		detachedEntityVC = entityVC;
	}

	#region Locations

	public LocationVC GetLocationVC(Location location)
	{
		if (locationVC != null && locationVC.Location == location)
			return locationVC;
		if (closeUpVC != null && closeUpVC.Location == location)
			return closeUpVC;
		return null;
	}

	public LocationVC GetTopmostLocationVC()
	{
		return closeUpVC != null ? closeUpVC : locationVC;
	}

	// The entity's centre in its location, or its cell's when the inventory panel shows it.
	public Vector2 GetEntityCenter(Entity entity)
	{
		var inventory = LocationObjectiveVC as LocationNoObjectiveVC;
		if (inventory != null && inventory.EntityVCs.ContainsKey(entity))
			foreach (Image cell in inventory.EntityImages)
				if (cell.Active && cell.Body == inventory.EntityVCs[entity].InventoryAppearenceVC)
					return cell.WorldBoundsStatic.Center;
		// An entity with no location appearance gives zero. One whose location is not shown gives
		// its local centre untransformed.
		Vector2 center = entity.LocationAppearence != null ? entity.LocationAppearence.Bounds.Center : Vector2.zero;
		LocationVC entityLocationVC = GetLocationVC(entity.Location);
		if (entityLocationVC == null)
			return center;
		return entityLocationVC.TransformPoint(center, CoordinateSystem.Local, CoordinateSystem.World);
	}

	private LocationVC CreateLocationVC(Location location, bool closeUp)
	{
		LocationScript script = location.LocationScript;
		var locationObject = new GameObject(location.ID);
		LocationVC result;
		if (script is PuzzleScript)
			result = closeUp ? locationObject.AddComponent<CloseupPuzzleVC>() : locationObject.AddComponent<PuzzleVC>();
		else
			result = closeUp ? locationObject.AddComponent<CloseupVC>() : locationObject.AddComponent<LocationVC>();
		result.Location = location;
		Utils.ControlledSetParentTransform(result, this);
		// Close-ups sit at z -100, in front of their location at 0 and behind the HUD at -200.
		result.position = new Vector3(0f, 0f, closeUp ? -100f : 0f);

		// the HUD stays over the locations; a close-up keeps the clicks from its location
		WidgetController.Instance.ExtractWidget(hud.ControlsContainer);
		WidgetController.Instance.PushWidget(new WidgetDescriptor(result, closeUp, false));
		WidgetController.Instance.PushWidget(new WidgetDescriptor(hud.ControlsContainer, false, false));

		if (script is PuzzleScript && (script as PuzzleScript).ShowPuzzleUIAutomatically())
			(result as PuzzleVC).EnablePuzzleUI();
		return result;
	}

	private void RemoveLocationVC(LocationVC vc)
	{
		if (vc == null)
			return;
		vc.UpdateLogic = false;
		vc.Location.LocationScript.Deactivate();
		if (vc is PuzzleVC)
			(vc as PuzzleVC).DisablePuzzleUI();
		vc.Location.DisableListedEntities();
		WidgetController.Instance.ExtractWidget(vc);
		Utils.ControlledDestroy(vc.gameObject);
	}

	private void ShowCurrentLocation()
	{
		Location location = Player.currentPlayer.CurrentLocation;
		// The same location keeps its views, because close-up changes arrive through
		// CurrentCloseUpLocationChanged.
		if (locationVC != null && locationVC.Location == location)
			return;

		// The close-up goes before its location.
		RemoveLocationVC(closeUpVC);
		closeUpVC = null;
		RemoveLocationVC(locationVC);
		locationVC = null;

		if (location != null)
		{
			locationVC = CreateLocationVC(location, false);
			// a close-up left open in this location opens again
			if (Player.currentPlayer.CurrentCloseUpLocation == null && !string.IsNullOrEmpty(location.ActiveCloseUpID))
				Player.currentPlayer.CloseUpLocation(location.ActiveCloseUpID);
		}
		// This also runs with no location, so music and the objective panel are refreshed.
		ShowCurrentCloseUp();
	}

	private void ShowCurrentCloseUp()
	{
		Location closeUp = Player.currentPlayer.CurrentCloseUpLocation;
		// A close-up that did not change keeps its view, but music and the panel are still
		// refreshed.
		if (closeUpVC == null || closeUpVC.Location != closeUp)
		{
			RemoveLocationVC(closeUpVC);
			closeUpVC = null;
			if (closeUp != null)
				closeUpVC = CreateLocationVC(closeUp, true);
		}
		StartCurrentLocationMusicAndAmbient();
		UpdateLocationObjectiveVC();
	}

	// a travel brings the interface back (a cutscene before it may have left it hidden)
	private void CurrentLocationChanged()
	{
		hud.ControlsContainer.Active = true;
		// The fade starts before the new location is built.
		Fade();
		ShowCurrentLocation();
	}

	private void CurrentCloseUpLocationChanged()
	{
		ShowCurrentCloseUp();
	}

	private void Fade()
	{
		fade.color = FadeColor;
		fade.Active = true;
		fade.Hide();
		FadeColor = Color.black;
	}

	#endregion

	#region Objective panel

	private bool LocationObjectiveVCShows(Objective objective)
	{
		if (LocationObjectiveVC is EntityListLocationObjectiveVC)
			return (LocationObjectiveVC as EntityListLocationObjectiveVC).Objective == objective;
		if (LocationObjectiveVC is FROGObjectiveVC)
			return (LocationObjectiveVC as FROGObjectiveVC).Objective == objective;
		if (LocationObjectiveVC is LocationNoObjectiveVC)
			return !(objective is EntityListObjective) && !(objective is FROGObjective);
		return false;
	}

	// The HUD's panel follows the current objective of the topmost location: the hidden-object list,
	// the FROG, or else the inventory.
	private void UpdateLocationObjectiveVC()
	{
		Location topmostLocation = Player.currentPlayer.TopmostLocation;
		// This method is itself the handler. It follows only the topmost location and moves its
		// subscription when that location changes.
		if (objectiveLocation != topmostLocation)
		{
			if (objectiveLocation != null)
				objectiveLocation.CurrentObjectiveChanged -= UpdateLocationObjectiveVC;
			objectiveLocation = topmostLocation;
			if (objectiveLocation != null)
				objectiveLocation.CurrentObjectiveChanged += UpdateLocationObjectiveVC;
		}

		Objective objective = topmostLocation != null ? topmostLocation.CurrentObjective : null;
		// The same objective keeps the panel, and the entity on the cursor stays where it is.
		if (LocationObjectiveVC != null && LocationObjectiveVCShows(objective))
			return;

		// The cursor entity goes back before the panel that would hold it is destroyed.
		ResetCursor(true);
		if (detachedEntityVC != null)
		{
			// the panel that would take the view back goes: a new one makes its own views
			Utils.ControlledDestroy(detachedEntityVC.gameObject);
			detachedEntityVC = null;
		}
		if (LocationObjectiveVC != null)
		{
			// The panel is disabled first, so it does no more work before it is destroyed.
			LocationObjectiveVC.enabled = false;
			Utils.ControlledDestroy(LocationObjectiveVC.gameObject);
		}

		var objectiveObject = new GameObject("Location Objective");
		Utils.ControlledSetParentTransform(objectiveObject, this);
		if (objective is EntityListObjective)
		{
			var entityListVC = objectiveObject.AddComponent<EntityListLocationObjectiveVC>();
			entityListVC.Objective = objective as EntityListObjective;
			entityListVC.ControlsContainer = hud.EntitiesList;
			hud.State = HUD.ContainerState.EntitiesList;
			LocationObjectiveVC = entityListVC;
		}
		else if (objective is FROGObjective)
		{
			var frogVC = objectiveObject.AddComponent<FROGObjectiveVC>();
			frogVC.Objective = objective as FROGObjective;
			frogVC.ControlsContainer = hud.FROGList;
			hud.State = HUD.ContainerState.FROG;
			LocationObjectiveVC = frogVC;
		}
		else
		{
			var inventoryVC = objectiveObject.AddComponent<LocationNoObjectiveVC>();
			inventoryVC.ControlsContainer = hud.InventoryList;
			hud.State = HUD.ContainerState.Inventory;
			LocationObjectiveVC = inventoryVC;
		}
	}

	#endregion

	#region Hints

	public void ShowTextHint(string text)
	{
		if (string.IsNullOrEmpty(text))
			return;
		hintLine.Text = text;
		hintLine.Show();
		// A hint of 50 characters stays 3 + 50 * 0.06 = 6 seconds.
		hintTimeLeft = HintMinTime + text.Length * HintTimePerCharacter;
	}

	public bool IsHintVisible()
	{
		return hintLine.Visible;
	}

	public void StopHint()
	{
		hintLine.Hide();
		hintTargets.StopAll();
	}

	private void ShowHintTarget(Vector2 position)
	{
		var target = new GameObject("HintTarget").AddComponent<HintTarget>();
		Utils.ControlledSetParentTransform(target, hintTargets);
		target.position = position;
		hintTargets.ZOrderer.AddStartingAt(0, target.ZOrderer);
	}

	#endregion

	#region HUD buttons

	private void HintButtonMouseDown(Widget sender, Vector2 localPosition, MouseButton mouseButton)
	{
		// A null hint does nothing, and the hint already shown stays.
		Hint hint = Player.currentPlayer.TopmostLocation.LocationScript.Hint();
		if (hint == null)
			return;

		// The previous hint and its targets go before the new ones show.
		StopHint();
		ShowTextHint(hint.Message);
		foreach (Hint.Position position in hint.Positions)
		{
			if (position is Hint.VectorPosition)
				ShowHintTarget((position as Hint.VectorPosition).Position);
			else if (position is Hint.EntityPosition)
				ShowHintTarget(GetEntityCenter((position as Hint.EntityPosition).Entity));
		}
		hud.OnHintMouseDown(hint.ExhaustHint);
	}

	private void MapButtonMouseDown(Widget sender, Vector2 localPosition, MouseButton mouseButton)
	{
		// The exit check comes first, then the location script may refuse the map.
		if (!Player.currentPlayer.CanExitFromCurrentLocation())
			return;
		if (!Player.currentPlayer.TopmostLocation.LocationScript.MapMouseDown())
			return;
		Map.Show(transform);
	}

	private void JournalButtonMouseDown(Widget sender, Vector2 localPosition, MouseButton mouseButton)
	{
		if (!Player.currentPlayer.TopmostLocation.LocationScript.JournalMouseDown())
			return;
		hud.ShowClosedJournalBook();
		Journal.Show(transform);
	}

	private void MenuButtonMouseDown(Widget sender, Vector2 localPosition, MouseButton mouseButton)
	{
		ShowIngameMenu();
	}

	private bool IsAnyWindowOpen()
	{
		// A running cutscene counts as an open window, so no menu and no tutorial pointer appear
		// over it.
		return IngameMenu.Instance != null || IngameOptions.Instance != null || IngameCredits.Instance != null ||
			Journal.Instance != null || Map.Instance != null || TalismanPopup.Instance != null || !Cutscene.IsFinished();
	}

	private void ShowIngameMenu()
	{
		if (IsAnyWindowOpen())
			return;
		IngameMenu.Show(transform);
	}

	#endregion

	#region Sounds

	public void StartCurrentLocationMusicAndAmbient()
	{
		Location location = Player.currentPlayer.CurrentLocation;
		Location closeUp = Player.currentPlayer.CurrentCloseUpLocation;
		if (location == null)
			return;

		// a close-up with sounds of its own plays them, else its location's go on
		string musicUrl = closeUp != null && !string.IsNullOrEmpty(closeUp.MusicURL) ? closeUp.MusicURL : location.MusicURL;
		string sfx = closeUp != null && !string.IsNullOrEmpty(closeUp.LoopedSfxURL) ? closeUp.LoopedSfxURL : location.LoopedSfxURL;

		music = !string.IsNullOrEmpty(musicUrl) ? AudioManager.GetClipByUrl(musicUrl) : null;
		if (music != null)
			AudioManager.Instance.PlayMusic(music, Sound.Volume.Full, Sound.Pan.Center, true, 2f);
		else
			AudioManager.Instance.StopMusic();

		// The ambience restarts only when its url changes, so a close-up sharing its location's
		// loop does not cut it.
		if (sfx != ambientURL)
		{
			if (ambient != null)
				AudioManager.Instance.StopSound(ambient, true);
			ambient = null;
			ambientURL = sfx;
			if (!string.IsNullOrEmpty(sfx))
			{
				ambient = AudioManager.Instance.PlaySound(AudioManager.GetClipByUrl(sfx), Sound.Volume.Full, Sound.Pan.Center, this);
				// Looping is set after PlaySound; the ambience loops until the url changes or the
				// controller is destroyed.
				ambient.AudioSource.loop = true;
			}
		}
	}

	#endregion

	public void ShowCutscene(VideoClip video, AudioClip audio, string subtitlesUrl, bool showInterfaceOnFinish,
		bool showSkip, string levelToLoad, float waitAfterCutscene)
	{
		StopHint();
		// The HUD stays hidden until a travel, or the cutscene's finish if asked, brings it back.
		// Music returns in CustomUpdate once the cutscene is over.
		hud.ControlsContainer.Active = false;
		AudioManager.Instance.StopMusic();
		Cutscene.Show(transform, video, audio, subtitlesUrl, showInterfaceOnFinish, showSkip, levelToLoad, waitAfterCutscene);
	}

	// Before the game scene is left (to the main menu): the entity goes back to the inventory and the
	// shown locations stop what they are doing, so that the game is saved as it stands.
	public void BeforeGameplayStop()
	{
		ResetCursor(true);
		StopHint();
		if (closeUpVC != null)
			closeUpVC.Location.LocationScript.Deactivate();
		if (locationVC != null)
			locationVC.Location.LocationScript.Deactivate();
	}

	#region MonoBehaviour

	public void Awake()
	{
		Instance = this;
	}

	public void Start()
	{
		// It is added only when the scene has none.
		if (ScenarioVC.Instance == null)
			gameObject.AddComponent<ScenarioVC>();

		// the scene's AudioManager starts at its defaults: the player's volumes, as the options set them
		AudioManager.Instance.SoundVolume = Player.currentPlayer.SoundVolume;
		AudioManager.Instance.MusicVolume = Player.currentPlayer.MusicVolume;
		AudioManager.Instance.DialogueVolume = Player.currentPlayer.DialogueVolume;

		cursorController = FindObjectOfType(typeof(CursorController)) as CursorController;
		CursorContainer = new GameObject("Cursor Container").AddComponent<CursorContainer>();
		CursorContainer.CursorController = cursorController;
		Utils.ControlledSetParentTransform(CursorContainer, this);

		cursorEntityHolder = new GameObject("Cursor Entity");
		Utils.ControlledSetParentTransform(cursorEntityHolder, this);

		hud = new HUD();
		Utils.ControlledSetParentTransform(hud.ControlsContainer, this);
		// The HUD's z of -200 lies between the close-ups' -100 and the hint line's -250.
		hud.ControlsContainer.position.z = -200f;
		hud.MapButton.OnMouseDown = MapButtonMouseDown;
		hud.JournalBookClosed.OnMouseDown = JournalButtonMouseDown;
		hud.JournalBookOpened.OnMouseDown = JournalButtonMouseDown;
		hud.GetWidgetByPath("Right/BtnHint").OnMouseDown = HintButtonMouseDown;
		hud.GetWidgetByPath("Right/BtnMenu").OnMouseDown = MenuButtonMouseDown;
		// The HUD is pushed first. Each new location view is pushed before it again, so the HUD
		// stays last.
		WidgetController.Instance.PushWidget(new WidgetDescriptor(hud.ControlsContainer, false, false));

		PickupAnimationsContainer = new GameObject("Pickup Animations").AddComponent<AnimationsContainer>();
		Utils.ControlledSetParentTransform(PickupAnimationsContainer, this);

		hintTargets = new GameObject("Hint Targets").AddComponent<HintTargetContainer>();
		Utils.ControlledSetParentTransform(hintTargets, this);

		hintLine = new GameObject("HintLine").AddComponent<HintLine>();
		Utils.ControlledSetParentTransform(hintLine, this);
		hintLine.position = new Vector3(-128f, 684f, -250f);

		MissPunishment = new GameObject("MissPunishment").AddComponent<MissPunishment>();
		Utils.ControlledSetParentTransform(MissPunishment, this);

		fade = new GameObject("Fade").AddComponent<ColoredRectangle>();
		Utils.ControlledSetParentTransform(fade, this);
		// The fade spans the same 1280x768 as the close-up and cutscene backgrounds, takes no
		// clicks, and is off until a travel.
		fade.position = new Vector3(-128f, -24f, -450f);
		fade.Size = new Vector2(1280f, 768f);
		fade.allowMouse = false;
		fade.Active = false;

		Player player = Player.currentPlayer;
		player.CurrentLocationChanged += CurrentLocationChanged;
		player.CurrentCloseUpLocationChanged += CurrentCloseUpLocationChanged;
		player.JournalContentChanged += hud.ShowNewJournalEntry;
		player.OnNewObjective += hud.ShowNewObjective;
		player.OnCompleteObjective += hud.ShowObjectiveCompletion;

		// This runs last, because CreateLocationVC needs the HUD and the handlers above must
		// already be set.
		ShowCurrentLocation();
	}

	private void UpdateCursorEntityHolder()
	{
		Vector3 mouse = CameraController.WorldMousePosition;
		// A z of -490 is the most negative of the layers set in this class.
		cursorEntityHolder.transform.localPosition = new Vector3(mouse.x, mouse.y, -490f);
	}

	private void UpdateCursor()
	{
		// an entity put on the cursor by the inventory (the next one of its group) takes its view along
		Entity cursorEntity = Player.currentPlayer.Cursor;
		// An entity with no view in the inventory panel is taken off the player's cursor.
		if (cursorEntityVC == null && cursorEntity != null)
		{
			var inventoryVC = LocationObjectiveVC as LocationNoObjectiveVC;
			if (inventoryVC != null && inventoryVC.EntityVCs.ContainsKey(cursorEntity))
				CursorEntityVC = inventoryVC.EntityVCs[cursorEntity];
			else
				Player.currentPlayer.Cursor = null;
		}

		// a view taken off the cursor goes when its entity has left the inventory
		if (detachedEntityVC != null)
		{
			// A view whose entity left the inventory is destroyed. A view moved out of the panel's
			// container, or left with no panel, is no longer tracked.
			if (!Player.currentPlayer.Inventory.Entities.Contains(detachedEntityVC.Entity))
			{
				Utils.ControlledDestroy(detachedEntityVC.gameObject);
				detachedEntityVC = null;
			}
			else if (LocationObjectiveVC == null || detachedEntityVC.transform.parent != LocationObjectiveVC.ControlsContainer.transform)
				detachedEntityVC = null;
		}

		Body current = cursor;
		// A cursor set through Cursor wins over the pointer.
		if (current == null)
			current = cursorEntityVC != null ? CursorContainer.PointerWithEntity : CursorContainer[CursorType.Pointer];
		if (cursorController != null)
			cursorController.Cursor = current;
		UpdateCursorEntityHolder();
	}

	private void UpdateTutorial()
	{
		Tutorial tutorial = Player.currentPlayer.Tutorial;
		TutorialItem item = tutorial.Active ? tutorial.GetNextItem() : null;
		Vector2? position = item != null ? TutorialVC.GetPosition(item) : null;
		// The pointer hides while a window is open or while the next item has no position.
		if (position == null || IsAnyWindowOpen())
		{
			if (tutorialUI != null)
				tutorialUI.Active = false;
			return;
		}
		// The pointer is created and pushed once, then only shown or hidden.
		if (tutorialUI == null)
		{
			tutorialUI = TutorialUI.Instantiate();
			tutorialUI.Message = string.Empty;
			Utils.ControlledSetParentTransform(tutorialUI, this);
			WidgetController.Instance.PushWidget(new WidgetDescriptor(tutorialUI.GetComponent<Widget>(), false, false));
		}
		tutorialUI.Active = true;
		tutorialUI.Position = position.Value;
	}

	public override void CustomUpdate()
	{
		base.CustomUpdate();

		hud.Update();

		if (hintLine.Visible)
		{
			hintTimeLeft -= Time.deltaTime;
			if (hintTimeLeft <= 0)
				hintLine.Hide();
		}

		// The fade is turned off once its hide has finished.
		if (fade.Active && fade.State == Widget.WidgetState.Hidden)
			fade.Active = false;

		// the miss punishment's overlay keeps the clicks from everything while it shows
		if (MissPunishment.Active != missPunishmentPushed)
		{
			if (MissPunishment.Active)
				WidgetController.Instance.PushWidget(new WidgetDescriptor(MissPunishment, true, false));
			else
				WidgetController.Instance.ExtractWidget(MissPunishment);
			missPunishmentPushed = MissPunishment.Active;
		}

		UpdateCursor();
		UpdateTutorial();

		// the location's music comes back after a cue or a cutscene
		if (music != null && AudioManager.Instance.GetCurrentMusicEntry() == null && Cutscene.IsFinished())
			AudioManager.Instance.PlayMusic(music, Sound.Volume.Full, Sound.Pan.Center, true, 2f);

		if (Input.GetKeyDown(KeyCode.Escape))
			ShowIngameMenu();
	}

	public void LateUpdate()
	{
		// The holder is placed again after this frame's updates, so the entity keeps up with the
		// mouse.
		UpdateCursorEntityHolder();
	}

	public void OnDestroy()
	{
		Player player = Player.currentPlayer;
		if (player != null)
		{
			player.CurrentLocationChanged -= CurrentLocationChanged;
			player.CurrentCloseUpLocationChanged -= CurrentCloseUpLocationChanged;
			if (hud != null)
			{
				player.JournalContentChanged -= hud.ShowNewJournalEntry;
				player.OnNewObjective -= hud.ShowNewObjective;
				player.OnCompleteObjective -= hud.ShowObjectiveCompletion;
			}
		}
		// The panel's subscription to the topmost location goes too.
		if (objectiveLocation != null)
			objectiveLocation.CurrentObjectiveChanged -= UpdateLocationObjectiveVC;
		if (ambient != null && AudioManager.Instance != null)
			AudioManager.Instance.StopSound(ambient, true);
		if (hud != null)
			hud.OnDestroy();
		// Instance stays: destroyed, it compares equal to null, while the scene's other objects that are
		// destroyed with it (the inventory's OnDestroy) still read it, as in Unity
	}

	#endregion
}
