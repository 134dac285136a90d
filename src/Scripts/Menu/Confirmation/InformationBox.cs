/*
 * A message window with one button. Show opens it under the given transform, resets Result to None
 * and stores the text. Start later copies that text into Label1 and wires the OK button, which
 * sets Result to Ok and hides the window.
 */
using UnityEngine;

using FlatFramework;

public class InformationBox : Window {
	
	public enum InformationResult
	{
		None,
		Ok ,
	}
	
	public InformationResult Result { get; private set; }
	private string text;
	
	protected override string WindowURL { get { return "Menu/Confirmation/InformationBox.wgt"; } }
	protected override string WidgetName { get { return "InformationBox"; } }
	
	private void BtnOkMouseDown(Widget sender, Vector2 localPosition, FlatFramework.MouseButton mouseButton)
	{
		Result = InformationResult.Ok;
		Hide();
	}
	
	public override void Start()
	{
		base.Start();
		
		// The window uses the same cursor as the CursorController on its parent.
		this.CursorController.Cursor=transform.parent.gameObject.GetComponent<CursorController>().Cursor;
		
		(this["InformationBox/Back/Label1"] as Label).Text=text;
		
		Button buttonOk = this["InformationBox/Back/BtnOk"] as Button;
		buttonOk.OnMouseDown = BtnOkMouseDown;
	}
	
	public static InformationBox Show(Transform transform, string text)
	{
		InformationBox window = Window.Show<InformationBox>(transform);
		window.Result=InformationResult.None;
		window.text=text;
		
		return window;
	}

}
