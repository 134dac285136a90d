/*
 * A credits window kept to one instance through the static Instance. Show does nothing while a
 * window is open, and Close clears Instance so the window can open again. The Done button and
 * Escape both hide it.
 */
using UnityEngine;
using FlatFramework;

public class IngameCredits : Window
{
	public static IngameCredits Instance;
	
	protected override string WindowURL { get { return "Menu/Options/Credits.wgt"; } }
	protected override string WidgetName { get { return "IngameCredits"; } }
	public Widget RootWidget { get { return this[WidgetName]; } }

	private void BtnDoneMouseDown(Widget sender, Vector2 localPosition, FlatFramework.MouseButton mouseButton)
	{
		Hide();
	}

	public override void Start()
	{
		base.Start();
		
		Button buttonDone = this["IngameCredits/Back/BtnDone"] as Button;
		buttonDone.OnMouseDown = BtnDoneMouseDown;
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
		
		Instance=null;
	}
	
	public static void Show(Transform parent)
	{
		if (Instance == null)
		{
			Instance=Show<IngameCredits>(parent);
		}
	}
}
