/*
 * The pause menu window, kept to one instance like the credits window. Show opens it and sets the
 * speed of the puzzle skip-button animation to zero. Close sets that speed to 1 and clears
 * Instance. The buttons resume the game, open IngameOptions under the GameController, or save and
 * return to the main menu.
 */
using UnityEngine;
using FlatFramework;

public class IngameMenu : Window
{
	public static IngameMenu Instance;
	
	protected override string WindowURL { get { return "UI/GameMenu/GameMenu.wgt"; } }
	protected override string WidgetName { get { return "IngameMenu"; } }
	public Widget RootWidget { get { return this[WidgetName]; } }

	private void BtnCancelMouseDown(Widget sender, Vector2 localPosition, FlatFramework.MouseButton mouseButton)
	{
		Hide();
	}

	/// <summary>
	/// The order matters: the controller is told gameplay is stopping, then player data and game
	/// data are saved. Only then is the controller's hierarchy destroyed and the MainMenu scene
	/// loaded.
	/// </summary>
	private void BtnMenuMouseDown(Widget sender, Vector2 localPosition, FlatFramework.MouseButton mouseButton)
	{
		if (GameController.Instance != null)
		{
			GameController.Instance.BeforeGameplayStop();
		}
		
		HOGFramework.model.Player.currentPlayer.Save();
		HOGFramework.model.Player.SaveGameData();
		
		if (GameController.Instance != null)
			Utils.DestroyAllRecursive(GameController.Instance.gameObject);
		Application.LoadLevel("MainMenu");
	}
	
	private void BtnOptionsMouseDown(Widget sender, Vector2 localPosition, FlatFramework.MouseButton mouseButton)
	{
		IngameOptions.Show(GameController.Instance.transform);
	}
	
	/// <summary>
	/// Sets the skip animation's speed to 0 if that widget exists. ResumeSomeStuff sets the speed
	/// to 1, not to the value logged here.
	/// </summary>
	private void PauseSomeStuff()
	{
		Image skipImage=WidgetController.Instance.GetWidgetByPath<Image>("PuzzleArea/BtnBack/BtnSkipAni");
		if (skipImage!=null)
		{
			Debug.Log("skipAni.Speed = " + (skipImage.Body as FlatAnimation).speed);
			(skipImage.Body as FlatAnimation).SetSpeed(0.0f);
		}			
	}
	
	private void ResumeSomeStuff()
	{
		Image skipImage=WidgetController.Instance.GetWidgetByPath<Image>("PuzzleArea/BtnBack/BtnSkipAni");
		if (skipImage!=null)
		{
			(skipImage.Body as FlatAnimation).SetSpeed(1.0f);
		}			
	}

	public override void Start()
	{
		base.Start();
		
		Button buttonCancel = this["IngameMenu/Back/BtnResume"] as Button;
		buttonCancel.OnMouseDown = BtnCancelMouseDown;
		Button buttonOptions = this["IngameMenu/Back/BtnOptions"] as Button;
		buttonOptions.OnMouseDown = BtnOptionsMouseDown;
		Button buttonMenu = this["IngameMenu/Back/BtnMenu"] as Button;
		buttonMenu.OnMouseDown = BtnMenuMouseDown;
	}
	
	public override void CustomUpdate()
	{
		base.CustomUpdate();

		if (Input.GetKeyDown(KeyCode.Escape)) {
			Hide();
		}
	}
	
	public override void Close()
	{
		base.Close();
		ResumeSomeStuff();
		Instance=null;
	}

	/// <summary>
	/// The skip animation's speed is set to 0 only when a new menu is created.
	/// </summary>
	public static void Show(Transform parent)
	{
		if (Instance == null)
		{
			Instance=Show<IngameMenu>(parent);
			Instance.PauseSomeStuff();
		}
	}
}
