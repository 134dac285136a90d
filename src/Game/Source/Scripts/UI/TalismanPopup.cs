/*
 * Shows the four talisman parts; each part's button is enabled only if the player has picked it
 * up. When Start finds all four, it turns on the player's fire resistance, shows a hint and
 * removes the parts from the inventory through scenario reactions; otherwise it shows a hint that
 * the talisman is unfinished. The close button or Escape hides the popup, and Show opens at most
 * one while Instance is set.
 */
using FlatFramework;
using HOGFramework;
using HOGFramework.model;
using UnityEngine;

public class TalismanPopup : Window
{
	/// <summary>
	/// Each entry is resolved against the player's locations by Entity.FromString, and its button
	/// is found by the entity's ID under TalismanPopup/Back.
	/// </summary>
	private static string[] elementNames = new string[] {
		"TownSquare.Wolfsbane",
        "ForestHuntersCamp.RopeOfWolfFur",
		"CastleTreasureRoom.SilverIngot",
		"ScaryForestSkullMountain.EaglesFeather",
	};

	protected override string WindowURL { get { return "UI/TalismanPopup.wgt"; } }
	protected override string WidgetName { get { return "TalismanPopup"; } }
	
	public static TalismanPopup Instance;
	
	void BtnCloseMouseDown(Widget sender, Vector2 localPosition, MouseButton mouseButton)
	{
		Hide();
	}

	void RemoveElements()
    {
        for (int i = 0; i < elementNames.Length; ++i)
        {
            // Each part is removed through a RemoveFromInventory reaction, one invocation per
            // entry.
            ScenarioVC.Instance.InvokeReaction(
                new HOGFramework.model.scenario.reaction.RemoveFromInventory(Entity.FromString(elementNames[i], Player.currentPlayer.Locations))
            );
        }
    }
	
	public override void Start()
	{
		base.Start();
		
		this["TalismanPopup/BtnClose"].OnMouseDown = BtnCloseMouseDown;

		// Starts true and is ANDed with each part's result, so a single missing part makes it
		// false.
		bool isCompleted = true;

		for (int i = 0; i < elementNames.Length; ++i)
        {
			Entity entity = Entity.FromString(elementNames[i], Player.currentPlayer.Locations);
			(this[string.Format("TalismanPopup/Back/{0}", entity.ID)] as Button).Enabled = entity != null && entity.PickupCount > 0;
			isCompleted &= entity != null && entity.PickupCount > 0;
		}

		if (isCompleted)
		{
			Player.currentPlayer.FireResistanceActive = true;
			GameController.Instance.ShowTextHint("My Talisman of Protection is now complete. I am now protected and resistant to fire.");

			RemoveElements();
		}
		else
		{
			GameController.Instance.ShowTextHint("My Talisman of Protection is not quite complete.");
		}
	}
	
	public override void CustomUpdate ()
	{
		base.CustomUpdate ();

		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Hide();
		}
	}
	
	/// <summary>
	/// Instance is cleared only here, so Show opens a new popup only after Close has run.
	/// </summary>
	public override void Close ()
	{
		base.Close ();
		
		Instance = null;
	}
	
	public static void Show(Transform parent)
	{
		if (Instance == null)
			Instance = Window.Show<TalismanPopup>(parent);
	}
}
