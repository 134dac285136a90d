using System;
using UnityEngine;
using HOGFramework;
using HOGFramework.Constants;
using FlatFramework;
using HOGFramework.model;

/// <summary>
/// Options window. Instance holds the one open copy; Close clears it so that Show can open a new
/// one.
/// </summary>
public class IngameOptions : Window
{
	public static IngameOptions Instance;
    private ProgressBar musicProgressBar;
    private ProgressBar soundProgressBar;
    private ProgressBar dialogueProgressBar;
	
	protected override string WindowURL
	{
		get { return "Menu/Options/Options.wgt"; }
	}

	protected override string WidgetName
	{
		get { return "IngameOptions"; }
	}
	
	public override void Close()
	{
		base.Close();
		Instance = null;
	}

    private void BtnCreditsMouseDown(Widget sender, Vector2 localPosition, FlatFramework.MouseButton mouseButton)
	{
		if(MainMenu.Instance != null)
			IngameCredits.Show(MainMenu.Instance.transform);
		else
			IngameCredits.Show(GameController.Instance.transform);
	}

    /// <summary>
    /// Copies the widget state into the player model, applies it to the screen, cursor and audio,
    /// saves it, then closes.
    /// </summary>
    private void BtnOkMouseDown(Widget sender, Vector2 localPosition, FlatFramework.MouseButton mouseButton)
    {
        HOGFramework.model.Player.currentPlayer.FullScreen = ((CheckBox)GetWidgetByPath("IngameOptions/Back/ChScreen")).Checked;
        Screen.fullScreen = HOGFramework.model.Player.currentPlayer.FullScreen;

        // A ticked ChCursor box means the custom cursor, so SystemCursor stores the opposite
        // value.
        HOGFramework.model.Player.currentPlayer.SystemCursor = !((CheckBox)this["IngameOptions/Back/ChCursor"]).Checked;
        this.CursorController.ShowSystemCursor = HOGFramework.model.Player.currentPlayer.SystemCursor;
        
        // The bars run from 0 to 100 and volumes from 0 to 1, so a Progress of 75 is stored as
        // 0.75.
        HOGFramework.model.Player.currentPlayer.SoundVolume = this.soundProgressBar.Progress / 100.0f;
        HOGFramework.model.Player.currentPlayer.MusicVolume = this.musicProgressBar.Progress / 100.0f;
        HOGFramework.model.Player.currentPlayer.DialogueVolume = this.dialogueProgressBar.Progress / 100.0f;

        AudioManager.Instance.SoundVolume = HOGFramework.model.Player.currentPlayer.SoundVolume;
        AudioManager.Instance.MusicVolume = HOGFramework.model.Player.currentPlayer.MusicVolume;
        AudioManager.Instance.DialogueVolume = HOGFramework.model.Player.currentPlayer.DialogueVolume;
        
        HOGFramework.model.Player.currentPlayer.SaveOptions();
        
        Close();
	}

	/// <summary>
	/// The change handlers already pushed the bar values into AudioManager as a preview. Restoring
	/// from the player model undoes that preview. Nothing is saved.
	/// </summary>
	private void BtnCancelMouseDown(Widget sender, Vector2 localPosition, FlatFramework.MouseButton mouseButton)
	{
		AudioManager.Instance.SoundVolume = HOGFramework.model.Player.currentPlayer.SoundVolume;
		AudioManager.Instance.MusicVolume = HOGFramework.model.Player.currentPlayer.MusicVolume;
        AudioManager.Instance.DialogueVolume = HOGFramework.model.Player.currentPlayer.DialogueVolume;
		Close();
	}

	/// <summary>
	/// The volume follows the bar on every change. The click sample plays only while the bar is in
	/// the Normal state.
	/// </summary>
	private void SoundProgressChanged()
	{
		AudioManager.Instance.SoundVolume = soundProgressBar.Progress / 100.0f;
		if(soundProgressBar.State == Widget.WidgetState.Normal)
		{
			AudioManager.Instance.PlaySound("UI/Sounds/Click.ogg", AudioManager.Instance.SoundVolume, Sound.Pan.Center, null);
			Debug.Log(AudioManager.Instance.SoundVolume);
		}
	}

	private void MusicProgressChanged()
	{
		AudioManager.Instance.MusicVolume = musicProgressBar.Progress / 100.0f;
		if(musicProgressBar.State == Widget.WidgetState.Normal)
		{
			AudioManager.Instance.PlaySound("UI/Sounds/Click.ogg", AudioManager.Instance.MusicVolume, Sound.Pan.Center, null);
		}
	}

    private void DialogueProgressChanged()
    {
        AudioManager.Instance.DialogueVolume = dialogueProgressBar.Progress / 100.0f;
        if (dialogueProgressBar.State == Widget.WidgetState.Normal)
        {
            AudioManager.Instance.PlaySound("UI/Sounds/Click.ogg", AudioManager.Instance.DialogueVolume, Sound.Pan.Center, null);
        }
    }

    /// <summary>
    /// One press is 5 on the 0 to 100 scale, which is 0.05 of volume.
    /// </summary>
    private void BtnLeftSoundMouseDown(Widget sender, Vector2 localPosition, FlatFramework.MouseButton mouseButton)
	{
		soundProgressBar.Progress -= 5.0f;
	}
	
	private void BtnRightSoundMouseDown(Widget sender, Vector2 localPosition, FlatFramework.MouseButton mouseButton)
	{
		soundProgressBar.Progress += 5.0f;
	}
	
	private void BtnLeftMusicMouseDown(Widget sender, Vector2 localPosition, FlatFramework.MouseButton mouseButton)
	{
		musicProgressBar.Progress -= 5.0f;
	}
	
	private void BtnRightMusicMouseDown(Widget sender, Vector2 localPosition, FlatFramework.MouseButton mouseButton)
	{
		musicProgressBar.Progress += 5.0f;
    }

    private void BtnLeftDialogueMouseDown(Widget sender, Vector2 localPosition, FlatFramework.MouseButton mouseButton)
    {
        dialogueProgressBar.Progress -= 5.0f;
    }

    private void BtnRightDialogueMouseDown(Widget sender, Vector2 localPosition, FlatFramework.MouseButton mouseButton)
    {
        dialogueProgressBar.Progress += 5.0f;
    }
	
	public override void Start ()
	{
		base.Start();

		this["IngameOptions/Back/BtnOk"].OnMouseDown = BtnOkMouseDown;
		this["IngameOptions/Back/BtnCredits"].OnMouseDown = BtnCreditsMouseDown;
		this["IngameOptions/Back/BtnCancel"].OnMouseDown = BtnCancelMouseDown;

		((CheckBox)this["IngameOptions/Back/ChScreen"]).Checked = HOGFramework.model.Player.currentPlayer.FullScreen;
		((CheckBox)this["IngameOptions/Back/ChCursor"]).Checked = !HOGFramework.model.Player.currentPlayer.SystemCursor;

        this["IngameOptions/Back/Music/BtnLeft"].OnMouseDown = BtnLeftMusicMouseDown;
		this["IngameOptions/Back/Music/BtnRight"].OnMouseDown = BtnRightMusicMouseDown;
		this["IngameOptions/Back/Sound/BtnLeft"].OnMouseDown = BtnLeftSoundMouseDown;
		this["IngameOptions/Back/Sound/BtnRight"].OnMouseDown = BtnRightSoundMouseDown;
        this["IngameOptions/Back/Dialogue/BtnLeft"].OnMouseDown = BtnLeftDialogueMouseDown;
        this["IngameOptions/Back/Dialogue/BtnRight"].OnMouseDown = BtnRightDialogueMouseDown;

		musicProgressBar = this["IngameOptions/Back/Music/Volume"] as ProgressBar;
		musicProgressBar.AllowMouseScroll = true;
		soundProgressBar = this["IngameOptions/Back/Sound/Volume"] as ProgressBar;
		soundProgressBar.AllowMouseScroll = true;
        dialogueProgressBar = this["IngameOptions/Back/Dialogue/Volume"] as ProgressBar;
        dialogueProgressBar.AllowMouseScroll = true;
		
		// Saved 0 to 1 volumes are scaled back to the 0 to 100 bar range.
		musicProgressBar.Progress = HOGFramework.model.Player.currentPlayer.MusicVolume * 100.0f;
		soundProgressBar.Progress = HOGFramework.model.Player.currentPlayer.SoundVolume * 100.0f;
        dialogueProgressBar.Progress = HOGFramework.model.Player.currentPlayer.DialogueVolume * 100.0f;

        // The handlers are hooked only after the initial Progress values are set, so loading the
        // saved values does not run the preview handlers.
        musicProgressBar.OnProgressChange = MusicProgressChanged;
        soundProgressBar.OnProgressChange = SoundProgressChanged;
        dialogueProgressBar.OnProgressChange = DialogueProgressChanged;
	}
	
	public override void CustomUpdate ()
	{
		base.CustomUpdate ();
		
		// Escape behaves as Cancel and Return behaves as OK.
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			this.BtnCancelMouseDown(null, Vector2.zero, FlatFramework.MouseButton.Left);
		}

        if (Input.GetKeyDown(KeyCode.Return))
        {
            this.BtnOkMouseDown(null, Vector2.zero, FlatFramework.MouseButton.Left);
        }
	}
	
	/// <summary>
	/// Does nothing while a copy is already open.
	/// </summary>
	public static void Show(Transform parent)
	{
		if(Instance == null)
		{
			Instance = Window.Show<IngameOptions>(parent);
		}
	}
}
