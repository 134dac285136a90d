using UnityEngine;
using FlatFramework;
using HOGFramework.model;

public class MainMenu : Window
{
	public static MainMenu Instance;

	// the scene that plays the game
	private const string GAME_LEVEL = "Game";

	protected override string WindowURL { get { return "Menu/MainMenu.wgt"; } }
	protected override string WidgetName { get { return "MainMenu"; } }

	private void BtnPlayMouseDown(Widget sender, Vector2 localPosition, FlatFramework.MouseButton mouseButton)
	{
		// continues the saved game; one that cannot be read is warned of, and Play then starts over from the beginning
		if (!Player.currentPlayer.LoadData())
		{
			Player.RecreateCurrentPlayer();
			Player.SaveGameData();
			InformationBox.Show(CursorController.transform, "The saved game could not be loaded. Press Play to start a new game.");
			return;
		}
		Player.SaveGameData();

		Application.LoadLevel(GAME_LEVEL);
	}

	private void BtnOptionsMouseDown(Widget sender, Vector2 localPosition, FlatFramework.MouseButton mouseButton)
	{
		IngameOptions.Show(transform);
	}

	private void BtnQuitMouseDown(Widget sender, Vector2 localPosition, FlatFramework.MouseButton mouseButton)
	{
		Application.Quit();
	}

	public override void Start()
	{
		Instance = this;

		// the blank player made on the first start becomes a saved profile, so that its options and game are kept
		if (Player.currentPlayer.Stub)
		{
			Player.RecreateCurrentPlayer();
			Player.SaveGameData();
		}

		AudioManager.Instance.SoundVolume = Player.currentPlayer.SoundVolume;
		AudioManager.Instance.MusicVolume = Player.currentPlayer.MusicVolume;
		AudioManager.Instance.DialogueVolume = Player.currentPlayer.DialogueVolume;

		base.Start();

		this["MainMenu/BtnPlay"].OnMouseDown = BtnPlayMouseDown;
		this["MainMenu/BtnOptions"].OnMouseDown = BtnOptionsMouseDown;
		this["MainMenu/BtnQuit"].OnMouseDown = BtnQuitMouseDown;
	}

	public override void Close()
	{
		base.Close();
		Instance = null;
	}
}
