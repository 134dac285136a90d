/*
 * Shows one dialogue line at a time in a single window. The static Show either creates the window
 * or refills the open one, finding the avatar image for the speaker name and loading the voice
 * clip. StartSpeech shows the skip button only when more dialogue states follow in a row on the
 * location's main channel. The next button closes the window on the last bubble and otherwise
 * stops the voice and sets IsFinished. Skip removes the queued dialogue states and closes the
 * window, and Close stops the audio and clears Instance.
 */
using FlatFramework;
using HOGFramework;
using HOGFramework.model;
using UnityEngine;

public class SpeechBubble : Window
{
	protected override string WindowURL { get { return "UI/SpeechBubble.wgt"; } }
	protected override string WidgetName { get { return "Speech"; } }
	public static int BUBBLE_WIDTH = 654;
	public static int BUBBLE_HEIGHT = 130;

	private string Name;
	private string Text;
	private string AvatarName;
	private AudioClip Voiceover;
	private Body Avatar;
	/// <summary>
	/// Set to false by StartSpeech and to true when next is pressed while more bubbles remain.
	/// </summary>
	public bool IsFinished;

	private void BtnSkipMouseDown(Widget sender, Vector2 localPosition, MouseButton mouseButton)
	{
		//skip all
		var mainChannel = Player.currentPlayer.TopmostLocation.LocationScript.MainChannel;

		// Removes consecutive dialogue states from the front of the queue and stops at the first
		// other state or when the queue is empty.
		while (!mainChannel.IsEmpty() && mainChannel.Peek() is CharacterDialogState)
		{
			mainChannel.Dequeue();
		}

		//exit
		Close();
	}

	private void BubbleBackMouseDown(Widget sender, Vector2 localPosition, MouseButton mouseButton)
	{
		if (!IsMoreBubblesToSkip())
        {
			Close();
		}
        else
        {
			AudioManager.Instance.StopDialogue();
			IsFinished = true;
		}
	}

	private bool IsMoreBubblesToSkip()
    {
		// A run of one or zero dialogue states is treated as the last bubble.
		return Player.currentPlayer.TopmostLocation.LocationScript.MainChannel.StatesInARow<CharacterDialogState>() > 1;
	}
	
	public override void Close ()
	{
		base.Close ();

		AudioManager.Instance.StopDialogue();
		Instance = null;
	}
	
	public override void Start()
	{
		base.Start ();

		// Sets the pointer cursor and wires the skip and next buttons; StartSpeech then shows the
		// line that Show stored.
		CursorController.Cursor = GameController.Instance.CursorContainer[CursorType.Pointer];

		this["Speech/BtnSkip"].OnMouseDown = BtnSkipMouseDown;
		this["Speech/SpeechBubble/BtnNext"].OnMouseDown = BubbleBackMouseDown;

		StartSpeech();
	}

	public void StartSpeech()
	{
		IsFinished = false;
		this["Speech/BtnSkip"].Active = IsMoreBubblesToSkip();

		UpdateWidgets();
    }

    public void UpdateWidgets()
    {
		(this["Speech/SpeechBubble/Name"] as Label).Text = Name;

		(this["Speech/SpeechBubble/Text"] as Label).Text = Text;

		// The voice starts each time the widgets are refreshed.
		if (Voiceover != null)
			AudioManager.Instance.PlayDialogue(Voiceover);

		if (Avatar != null)
		{
			(this["Speech/SpeechBubble/Avatar"] as Image).Body = Avatar;
		}
		else
		{
			(this["Speech/SpeechBubble/Avatar"] as Image).Body = null;
		}

		(this["Speech/SpeechBubble/Avatar"] as Image).CustomUpdate();
	}
	
	public static void Show(Transform parentTransform, string avatarName, string name, string text, string voiceOverUrl)
	{
		// A new window gets its first StartSpeech from Start, so only a window that is already
		// open needs StartSpeech called here.
		bool update = true;

		if (Instance == null)
		{
			Instance = SpeechBubble.Show<SpeechBubble>(parentTransform);
			update = false;
		}

		Instance.Name = name;
		Instance.Text = text;
		Instance.AvatarName = avatarName;
		// Clears the previous speaker's avatar and voice so that a line without them does not keep
		// the old ones.
		Instance.Avatar = null;
		Instance.Voiceover = null;

		if (!string.IsNullOrEmpty(avatarName))
		{
			string avatarUrl = string.Empty;
			// A name not in this list leaves the URL empty, so no avatar is shown.
			switch (avatarName)
			{
				case "AnnePelios": avatarUrl = "UI/Avatars/Avatar_AnneP.png"; break;
				case "Baron": avatarUrl = "UI/Avatars/Avatar_Baron.png"; break;
				case "Beast": avatarUrl = "UI/Avatars/Avatar_Beast.png"; break;
				case "Bella": avatarUrl = "UI/Avatars/Avatar_Bella.png"; break;
				case "Boy": avatarUrl = "UI/Avatars/Avatar_Boy.png"; break;
				case "Butler": avatarUrl = "UI/Avatars/Avatar_Buttler.png"; break;
				case "Caprice": avatarUrl = "UI/Avatars/Avatar_Caprice.png"; break;
				case "Curio": avatarUrl = "UI/Avatars/Avatar_Curio.png"; break;
				case "Doorman": avatarUrl = "UI/Avatars/Avatar_Doorman.png"; break;
				case "Gerard":  avatarUrl = "UI/Avatars/Avatar_Gerard.png"; break;
				case "Figure":  avatarUrl = "UI/Avatars/Avatar_Figure.png"; break;
				case "Guard":   avatarUrl = "UI/Avatars/Avatar_Guard.png"; break;
				case "Guardian": avatarUrl = "UI/Avatars/Avatar_Guardian.png"; break;
				case "Jacques": avatarUrl = "UI/Avatars/Avatar_Jacques.png"; break;
				case "Knight": avatarUrl = "UI/Avatars/Avatar_Knight.png"; break;
				case "LadyF":  avatarUrl = "UI/Avatars/Avatar_LadyF.png"; break;
				case "Maid":   avatarUrl = "UI/Avatars/Avatar_Maid.png"; break;
				case "Malger": avatarUrl = "UI/Avatars/Avatar_Malger.png"; break;
				case "Parrot": avatarUrl = "UI/Avatars/Avatar_Parrot.png"; break;
				case "Pirate": avatarUrl = "UI/Avatars/Avatar_Pirate.png"; break;
				case "Raphael": avatarUrl = "UI/Avatars/Avatar_Rahpael.png"; break;
			}

			if (!string.IsNullOrEmpty(avatarUrl))
			{
				Instance.Avatar = Body.GetByUrl(avatarUrl).GetComponent<Body>();
			}
			else
			{
				Instance.Avatar = null;
			}
		}

		if(!string.IsNullOrEmpty(voiceOverUrl))
		{
			// The resource path is converted to one without an extension for loading; if the load
			// fails or the resource is not an AudioClip, the result is null and no voice plays.
			string voiceOverResourceUrl = FlatFramework.Utils.UrlConvert(voiceOverUrl, UrlType.ResourcesRelative, UrlType.ResourcesRelativeWithoutExtension);
			Instance.Voiceover = Bundles.LoadResource(voiceOverResourceUrl, typeof(AudioClip)) as AudioClip;
		}

		if (update)
        {
			Instance.StartSpeech();
		}
	}
	
	public static SpeechBubble Instance;
}
