/*
 * Shows a two-button message window parented to the game controller. Show stores the text and
 * captions in fields, and Start later copies them into the widgets, so they must be set before
 * Start runs. Clicking either button records Result, calls the optional callback and hides the
 * window. A caller can either poll Result or pass a callback.
 */
using FlatFramework;
using UnityEngine;


public class MessageBox : Window
{
	protected override string WindowURL { get { return "UI/MessageBox.wgt"; } }
	protected override string WidgetName { get { return "MessageBox"; } }
	
	/// <summary>
	/// Stays None until a button is pressed; Button1 belongs to BtnA and Button2 to BtnB.
	/// </summary>
	public enum MessageResult
	{
		None = 0,
		Button1,
		Button2,
	}
	
	public delegate void MessageBoxButtonCallback(MessageBox sender, MessageResult button);
	
	private MessageBoxButtonCallback ButtonCallback;
	
	private string buttonACaption;
	private string buttonBCaption;
	private string text;
	
	public MessageResult Result { get; private set; }
	
	/// <summary>
	/// The callback is optional, and a null one is skipped.
	/// </summary>
	private void DoButtonCallback(MessageResult result)
	{
		if (ButtonCallback != null)
			ButtonCallback(this, result);
	}
	
	private void BtnAMouseDown(Widget sender, Vector2 localPosition, MouseButton mouseButton)
	{
		// Result is set before the callback runs, so the callback can read it from sender, and the
		// window hides only after the callback returns.
		Result = MessageResult.Button1;
		
		DoButtonCallback(Result);
		
		Hide();
	}
	
	private void BtnBMouseDown(Widget sender, Vector2 localPosition, MouseButton mouseButton)
	{
		Result = MessageResult.Button2;
		
		DoButtonCallback(Result);
		
		Hide();
	}
	
	public override void Start()
	{
		base.Start();
		
		CursorController.Cursor = GameController.Instance.CursorContainer[HOGFramework.CursorType.Pointer];
		
		(this["MessageBox/Back/Text"] as Label).Text  = text;
		
		Button btn = this["MessageBox/Back/BtnA"] as Button;
		btn.Text = buttonACaption;
		btn.OnMouseDown = BtnAMouseDown;
		
		btn = this["MessageBox/Back/BtnB"] as Button;
		btn.Text = buttonBCaption;
		btn.OnMouseDown = BtnBMouseDown;
	}
	
	public static MessageBox Show(string text, string btnACaption, string btnBCaption)
	{
		MessageBox mb = Window.Show<MessageBox>(GameController.Instance.transform);
		
		mb.Result = MessageResult.None;
		mb.buttonACaption = btnACaption;
		mb.buttonBCaption = btnBCaption;
		mb.text = text;
		
		// This overload takes no callback, so it clears the field and leaves the caller to read
		// Result.
		mb.ButtonCallback = null;
		
		return mb;
	}
	
	public static MessageBox Show(string text, string btnACaption, string btnBCaption, MessageBoxButtonCallback buttonCallback)
	{
		MessageBox mb = Window.Show<MessageBox>(GameController.Instance.transform);
		
		mb.Result = MessageResult.None;
		mb.buttonACaption = btnACaption;
		mb.buttonBCaption = btnBCaption;
		mb.text = text;
		
		// Using += on the null field works like assignment; a null argument leaves no callback.
		mb.ButtonCallback += buttonCallback;
		
		return mb;
	}
}
