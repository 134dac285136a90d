/*
 * Watches a dressing room for four disguise items all being shown. The first time they are, Update
 * records DisquiseMade, hides the items, makes the Mannequin unclickable and picks up DressedCloak
 * into the inventory.
 */
using HOGFramework;
using HOGFramework.model;
using HOGFramework.model.scenario.reaction;
using HOGFramework.model.entity;

public class TownTheaterDressingRoom : LocationScript
{
	public string[] entities = {"EclipseNeclace", "CloakBig", "Eyepatch", "RedSash"}; 

	public TownTheaterDressingRoom(Location location) : base (location)
	{

	}

	/// <summary>
	/// True only if every named entity is enabled; an empty list would give true.
	/// </summary>
	public bool CheckDisguise() {
		bool found=true;
		for (int i=0;i<entities.Length; i++) {
			found &= Location.Entities [entities [i]].LocationAppearence.Enabled;
		}
		return found;
	}

	public override void Update () {
		base.Update ();

		if (!Location.MetaProperties.ContainsKey ("DisquiseMade") && CheckDisguise ()) {
			Location.MetaProperties ["DisquiseMade"] = "1";
			for (int i = 0; i < entities.Length; i++) {
				Location.Entities [entities [i]].LocationAppearence.Enabled = false;
			}
			Location.Entities ["Mannequin"].LocationAppearence.Performance.Enabled = false;
			ScenarioVC.Instance.InvokeReaction(new PickUp(Location.Entities["DressedCloak"], PickUpMode.ToInventory));
		}
	}
}
