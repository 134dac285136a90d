/*
 * Puts an entity into the inventory: queued on its own location's channel, added straight to the
 * inventory when Silent, or picked up visibly through its location VC.
 */
using HOGFramework.model.scenario.reaction;

public class PickUpScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(PickUp reaction)
    {
        if (reaction.Enqueue)
            reaction.Entity.Location.LocationScript.MainChannel.AddPickUp(reaction.Entity, reaction.PickUpMode);
        else if (reaction.Silent)
            HOGFramework.model.Player.currentPlayer.Inventory.Add(reaction.Entity);
        else
        {
            // The VC of the entity's own location, not the topmost one, performs the pickup with
            // the given PickUpMode.
            LocationVC locationVC = GameController.Instance.GetLocationVC(reaction.Entity.Location);
            locationVC.PickupEntity(locationVC.GetEntityVC(reaction.Entity), reaction.PickUpMode);
        }
    }
}
