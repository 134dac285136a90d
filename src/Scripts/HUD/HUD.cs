/*
 * Builds the in-game heads-up display from the "UI/HUD.wgt" resource and keeps references to its
 * child widgets, which it finds by path under the root widget. The State setter switches between
 * three item panels. Small state machines drive the journal book and the objective icon:
 * ShowNewJournalEntry and ShowNewObjective start an animation and set a state, and Update moves
 * each state on once its animation stops playing. Update also enables or disables the map button
 * from the player's exit permission, and brings the hint button back when the hint recharge
 * animation ends.
 */
using System;
using UnityEngine;

using FlatFramework;
using HOGFramework.Constants;
using HOGFramework.model;

/// <summary>
/// The class derives from nothing, so Update and OnDestroy run only when the owning code calls
/// them.
/// </summary>
public class HUD
{
	/// <summary>
	/// Chooses which one of the InvArea/Inv, InvArea/List and InvArea/FROG panels is shown and
	/// takes mouse input.
	/// </summary>
	public enum ContainerState
	{
		Inventory,
		EntitiesList,
		FROG,
	}
	
	/// <summary>
	/// Opening and Closing are in-between states. Update turns them into Opened and Closed once the
	/// matching animation widget stops playing.
	/// </summary>
	private enum JournalBookState
	{
		Closed,
		Closing,
		Opened,
		Opening,
	}

	/// <summary>
	/// The two Start states play a one-shot animation. When it stops, Update moves
	/// CompletedObjectiveStart to its loop, and moves NewObjectiveStart to None, which hides the
	/// icon.
	/// </summary>
	private enum ObjectiveIconState
	{
		None,
		NewObjectiveStart,
		NewObjectiveLoop,
		CompletedObjectiveStart,
		CompletedObjectiveLoop,
	}

	private ObjectiveIconState objectiveIconState;
	private JournalBookState   journalBookState;

	private SlidingPanel slidingPanel;
	private Image title01;
	private Label label01;
	private Image title02;
	private Label label02;
	private Image objectiveIco;
	private Image journalBookClosing;
	private Button journalBookClosed;
	private Image journalBookOpening;
	private Button mapButton;
	private Image inventoryTip;
	private Image talismanGlow;
	private Button journalBookOpened;
	private Widget inventoryList;
	private Widget entitiesList;
	private Widget frogList;

	/// <summary>
	/// Root widget of the instantiated HUD. GetWidgetByPath searches under it, so it is assigned in
	/// the constructor before any path lookup.
	/// </summary>
	Widget controlsContainer; public Widget ControlsContainer { get { return controlsContainer; } }

	public HUD()
	{  
		GameObject rootObject=GameObject.Instantiate(Bundles.LoadResource("UI/HUD.wgt", typeof(UnityEngine.Object))) as GameObject;
		rootObject.name="HUD";
		Widget rootWidget=rootObject.GetComponent<Widget>();
		rootWidget.position.x=-116.0f;
		controlsContainer=rootWidget;
		
		// At start only the closed-book button is visible. The opening, closing and opened
		// variants are hidden, which matches the Closed state set below.
		journalBookClosed = GetWidgetByPath("Left/BookCloseBtn") as Button;
		journalBookClosed.alphaHitTest = true;
		
		journalBookOpening=GetWidgetByPath("Left/BookOpenAni") as Image;
		journalBookOpening.Active=false;
		
		journalBookClosing=GetWidgetByPath("Left/BookCloseAni") as Image;
		journalBookClosing.Active=false;
		
		journalBookOpened=GetWidgetByPath("Left/BookOpenBtn") as Button;
		journalBookOpened.Active=false;

		talismanGlow = GetWidgetByPath("ScreenGlow") as Image;
		// With mouse input off, the full-screen glow does not take clicks meant for widgets
		// beneath it.
		talismanGlow.allowMouse = false;
		talismanGlow.Active = false;

		journalBookOpened.alphaHitTest=true;
		journalBookOpening.allowMouse=false;
		journalBookClosing.allowMouse=false;

		journalBookState=JournalBookState.Closed;

		mapButton=GetWidgetByPath("Right/MapBtn") as Button;

		// The tooltip is a separate instance added to the container, not part of the HUD resource.
		// OnDestroy therefore removes and destroys it explicitly.
		GameObject tip=GameObject.Instantiate(Bundles.LoadResource("UI/InventoryTip.wgt", typeof(UnityEngine.Object))) as GameObject;
		tip.name="InventoryTip";
		inventoryTip=tip.GetComponent<Image>();
		ControlsContainer.AddChild(inventoryTip);
		inventoryTip.Active=false;

		GetWidgetByPath("Right/MapBtn").alphaHitTest = true;

		GetWidgetByPath("Right/HintAni").Active=false;
		// Any difficulty other than the enum's default value selects the challenge version of the
		// hint recharge animation.
		string hintAni=(Player.currentPlayer.Difficulty!=default(Player.DifficultyMode))?"UI/HUD/HintAni_Challenge.ani":"UI/HUD/HintAni.ani";
		(GetWidgetByPath("Right/HintAni") as Image).Body=Body.GetByUrl(hintAni).GetComponent<Body>();
		
		title01=GetWidgetByPath("InvArea/Title01") as Image;
		title01.allowMouse=false;
		
		label01=GetWidgetByPath("InvArea/Label01") as Label;
		label01.allowMouse=false;
		
		title02=GetWidgetByPath("InvArea/Title02") as Image;
		title02.allowMouse=false;
		
		label02=GetWidgetByPath("InvArea/Label02") as Label;
		label02.allowMouse=false;

		// These are assigned before State is set on the next lines, because the setter
		// dereferences all three lists, the sliding panel and both title/label pairs.
		InventoryList=GetWidgetByPath("InvArea/Inv");
		EntitiesList=GetWidgetByPath("InvArea/List");
		FROGList     = GetWidgetByPath("InvArea/FROG");
		slidingPanel=GetWidgetByPath("InvArea") as SlidingPanel;

		State=ContainerState.Inventory;
		
		objectiveIco = GetWidgetByPath("Left/ObjectiveIco") as Image;
		objectiveIco.allowMouse = false;
		objectiveIco.Active = false;

		objectiveIconState=ObjectiveIconState.None;
	}

	public SlidingPanel SlidingPanel { get { return slidingPanel; } }

	/// <summary>
	/// Each case turns on exactly one list, sets the panel's sliding mode and shows one title/label
	/// pair. For example, EntitiesList activates entitiesList, turns autoSliding off, calls SlideUp
	/// and shows label01 with "Collect items". A value outside the enum is only stored.
	/// </summary>
	ContainerState state; public ContainerState State
	{
		get { return state; }
		set
		{
			state=value;
			
			switch (state)
			{
			case ContainerState.Inventory:
				inventoryList.Active=inventoryList.allowMouse=true;
				entitiesList.Active=entitiesList.allowMouse=false;
				frogList.Active = frogList.allowMouse = false;
				
				slidingPanel.autoSliding=true;
				slidingPanel.SlideDown();
				
				label01.Active=true;
				title01.Active=true;
				
				label01.Text="Inventory";
				
				label02.Active=false;
				title02.Active=false;
				
				break;
			case ContainerState.EntitiesList:
				inventoryList.Active=inventoryList.allowMouse=false;
				entitiesList.Active=entitiesList.allowMouse=true;
				frogList.Active = frogList.allowMouse = false;
				
				slidingPanel.autoSliding=false;
				slidingPanel.SlideUp();
				
				label01.Active=true;
				title01.Active=true;
				
				label01.Text="Collect items";
				
				label02.Active=false;
				title02.Active=false;

				break;
			case ContainerState.FROG:
					inventoryList.Active=inventoryList.allowMouse=false;
					entitiesList.Active=entitiesList.allowMouse=false;
					frogList.Active = frogList.allowMouse = true;
				
					slidingPanel.autoSliding=false;
					slidingPanel.SlideUp();
				
					label02.Active=true;
					title02.Active=true;
				
					label02.Text="Find all the pieces";
				
					label01.Active=false;
					title01.Active=false;
					break;
			default:
				break;
			}
		}
	}

	public Button JournalBookOpened { get { return journalBookOpened; } }
	public Button JournalBookClosed { get { return journalBookClosed; } }

	public Button MapButton { get { return mapButton; } }

	public Widget InventoryList { get { return inventoryList; } private set { inventoryList=value; } }
	/// <summary>
	/// Reveal is called only on an off-to-on change. Setting true while already glowing, or setting
	/// false, only assigns Active.
	/// </summary>
	public bool TalismanGlowing { 
		get 
		{ 
			return talismanGlow.Active; 
		} 
		set
		{
			if (!talismanGlow.Active && value != false)
			{
				talismanGlow.Active = true;
				talismanGlow.Reveal();
			}
			else
			{
				talismanGlow.Active = value;
			}
		}
	}

	public Widget EntitiesList { get { return entitiesList; } private set { entitiesList=value; } }

	/// <summary>
	/// Unlike the other two lists this one has a public setter. A new widget does not get its
	/// Active and allowMouse values until State is set again.
	/// </summary>
	public Widget FROGList { get { return frogList;} set { frogList = value;} }

	/// <summary>
	/// Returns the animation resource for an icon state, or string.Empty for None. In this class it
	/// is called only with NewObjectiveStart and CompletedObjectiveLoop.
	/// </summary>
	private string GetObjectiveIcoUrl(ObjectiveIconState state)
	{
		switch (state)
		{
		case ObjectiveIconState.NewObjectiveStart:
			return "UI/HUD/ObjNewAppear.ani";
	
		case ObjectiveIconState.NewObjectiveLoop:
			return "UI/HUD/ObjNewLoop.ani";
	
		case ObjectiveIconState.CompletedObjectiveStart:
			return "UI/HUD/ObjCompleteAppear.ani";
	
		case ObjectiveIconState.CompletedObjectiveLoop:
			return "UI/HUD/ObjCompleteLoop.ani";

		default:
			return string.Empty;
		}
	}
	
	/// <summary>
	/// Hides the other three book widgets and plays the opening animation from any state, including
	/// Opened. Update later shows the opened-book button.
	/// </summary>
	public void ShowNewJournalEntry()
	{
		journalBookState=JournalBookState.Opening;
		
		journalBookClosed.Active=false;
		journalBookClosing.Active=false;
		journalBookOpened.Active=false;
		
		journalBookOpening.Active=true;
		(journalBookOpening.Body as FlatAnimation).animation.Play();
	}
	
	/// <summary>
	/// Does nothing while Closed or Closing. From Opening or Opened it switches straight to the
	/// closed button without playing the closing animation, which cuts an opening animation short.
	/// </summary>
	public void ShowClosedJournalBook()
	{
		if (journalBookState==JournalBookState.Closing ||
		    journalBookState==JournalBookState.Closed)
		{
			return;
		}
		
		journalBookState=JournalBookState.Closed;
		
		journalBookClosed.Active=true;
		journalBookClosing.Active=false;
		journalBookOpened.Active=false;
		journalBookOpening.Active=false;
	}
	
	// Objective completion
	public void ShowNewObjective()
	{
		// Update hides the icon again when this appear animation stops playing.
		objectiveIconState = ObjectiveIconState.NewObjectiveStart;
		objectiveIco.Active = true;
		objectiveIco.Body = Body.GetByUrl(GetObjectiveIcoUrl(objectiveIconState)).GetComponent<Body>();
	}

	public void ShowObjectiveCompletion()
	{
	}

	public void HideObjectiveIcon()
	{
		// Setting None stops Update from advancing the icon.
		objectiveIconState = ObjectiveIconState.None;
		objectiveIco.Active = false;
	}

	/// <summary>
	/// The sound plays on every call. Only when exhaustHint is true does the hint button disappear
	/// and the recharge animation restart from time 0. CustomUpdate applies that first frame at
	/// once, and Update shows the button again when the animation ends.
	/// </summary>
	public void OnHintMouseDown(bool exhaustHint)
	{
		AudioManager.Instance.PlaySound(Sound.HintUse);
		
		if (exhaustHint)
		{
			GetWidgetByPath("Right/BtnHint").Active=false;
			Image hint=ControlsContainer.GetWidgetByPath<Image>("Right/HintAni");
			hint.Active=true;
			FlatAnimation hintAni=hint.Body as FlatAnimation;
			hintAni.animation.Stop();
			hintAni.animation["Default"].time = 0;
			hintAni.animation.Play();
			hintAni.CustomUpdate();
		}
	}
	
	// InventoryTip
	public void ShowInventoryTip(Widget widget, string text)
	{
		inventoryTip.Active=true;
		// Converts the widget's position from its parent space into world space, then into the
		// container's local space. The tip is then raised by the widget's height and centred on
		// it; for a widget 100 wide and a tip 60 wide, x moves by 50 - 30 = 20.
		inventoryTip.position = ControlsContainer.TransformPoint(widget.TransformPoint(widget.position, CoordinateSystem.Parent, CoordinateSystem.World), CoordinateSystem.World, CoordinateSystem.Local);
		inventoryTip.position.z=-230.0f;
		inventoryTip.position.y+=widget.Size.y;
		inventoryTip.position.x+=(widget.Size.x*0.5f-inventoryTip.Size.x*0.5f);
		
		// The ItemName label is looked up on every call.
		Label label=inventoryTip.gameObject.transform.Find("ItemName").gameObject.GetComponent<Label>();
		label.Text=text;
	}
	
	public void HideInventoryTip()
	{
		inventoryTip.Active=false;
	}

	public void OnDestroy()
	{
		if (ControlsContainer!=null)
		{
			// Removes the tip's z-order entry from the container before its GameObject is
			// destroyed, then drops the reference.
			ControlsContainer.ZOrderer.Remove(inventoryTip.ZOrderer);
			Utils.ControlledDestroy(inventoryTip.gameObject);
			inventoryTip=null;
		}
	}

	/// <summary>
	/// Transform.Find treats the path as relative to the HUD root. The method returns null when
	/// nothing matches, but the constructor dereferences its results directly, so the resource has
	/// to contain every path asked for.
	/// </summary>
	public Widget GetWidgetByPath(string widgetPath)
	{
		Transform found=controlsContainer.gameObject.transform.Find(widgetPath);
		if (found!=null)
		{
			return found.gameObject.GetComponent<Widget>();
		}
		
		return null;
	}
	
	// Update HUD

	bool previousMapButtonEnabledState;
	/// <summary>
	/// Together with the flag above, this records the frame on which leaving the location first
	/// became impossible.
	/// </summary>
	float mapDisablingTime;

	public void Update()
	{
		// map button
		bool mapButtonEnabled = Player.currentPlayer.CanExitFromCurrentLocation();
		// The time is stored on the first blocked frame, and the button is disabled only after
		// more than 0.5 s. If exit is blocked at t=10.0, the button stays enabled at 10.4 and is
		// disabled at 10.6. Because the flag starts false, a block present from the first call
		// compares against time 0.
		if(!mapButtonEnabled)
		{
			if(previousMapButtonEnabledState)
			{
				mapDisablingTime = Time.time;
			}
			
			if(Time.time - mapDisablingTime > 0.5f)
			{	
				if(MapButton.Enabled)
				{
					MapButton.Enabled=false;
				}
			}
		}		
		else
		{
			if(!MapButton.Enabled)
			{
				// Before the button is enabled again, its up animation is rewound by its full
				// length and applied.
				FlatAnimation flatAnimation = MapButton.UpBody as FlatAnimation;
				flatAnimation.Rewind(flatAnimation.Length);
				flatAnimation.CustomUpdate();
				MapButton.Enabled = true;
			}
		}
		
		previousMapButtonEnabledState = mapButtonEnabled;
		
		// hint
		Image hintAni=ControlsContainer.GetWidgetByPath<Image>("Right/HintAni");
		FlatAnimation hintAnimation=hintAni.Body as FlatAnimation;

		// The hint becomes ready when the recharge animation stops while active, or on F3 when the
		// Cheats config flag is on. Deactivating hintAni means this block runs only once per
		// recharge.
		if ((Config.Data.AsBool("Cheats", false) && hintAni.Active && Input.GetKeyDown(KeyCode.F3))
		||(hintAni.Active && !hintAnimation.IsPlaying))
		{
			AudioManager.Instance.PlaySound(Sound.HintReady);
			GetWidgetByPath("Right/BtnHint").Active=true;
			hintAni.Active=false;
		}

		if (objectiveIconState == ObjectiveIconState.CompletedObjectiveStart ||
			objectiveIconState == ObjectiveIconState.NewObjectiveStart)
		{
			if (!(objectiveIco.Body as FlatAnimation).IsPlaying)
			{
				if (objectiveIconState == ObjectiveIconState.CompletedObjectiveStart)
				{
					objectiveIconState = ObjectiveIconState.CompletedObjectiveLoop;
					objectiveIco.Body = Body.GetByUrl(GetObjectiveIcoUrl(objectiveIconState)).GetComponent<Body>();
				}
				else if (objectiveIconState == ObjectiveIconState.NewObjectiveStart)
				{
					objectiveIconState = ObjectiveIconState.None;
					objectiveIco.Active = false;
				}
			}
		}

		// Only the in-between book states need polling; Opened and Closed stay as they are.
		if (journalBookState==JournalBookState.Opening)
		{
			// if finished playing ANIMATION
			if(! (journalBookOpening.Body as FlatAnimation).IsPlaying) {
				journalBookOpening.Active = false;
				
				// switch states
				journalBookOpened.Active=true;
				journalBookState=JournalBookState.Opened;
			}
		}
		else if (journalBookState==JournalBookState.Closing)
		{
			if(! (journalBookClosing.Body as FlatAnimation).IsPlaying) {
				journalBookClosing.Active=false;
	
				journalBookClosed.Active=true;
				
				journalBookState=JournalBookState.Closed;
			}
		}
	}
}
