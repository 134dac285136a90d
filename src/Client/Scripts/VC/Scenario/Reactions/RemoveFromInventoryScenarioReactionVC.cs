/*
 * Removes an entity from the inventory, first letting go of it if it is held on the cursor.
 */
using HOGFramework.model.scenario.reaction;

public class RemoveFromInventoryScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(RemoveFromInventory reaction)
    {
        // Detaching goes through normal dispatch as DetachFromCursor(false) before the removal;
        // the Contains check skips entities not in the inventory.
        if(HOGFramework.model.Player.currentPlayer.Cursor == reaction.Entity)
            ScenarioVC.Instance.InvokeReaction(new DetachFromCursor(false));
        if (HOGFramework.model.Player.currentPlayer.Inventory.Entities.Contains(reaction.Entity))
            HOGFramework.model.Player.currentPlayer.Inventory.Remove(reaction.Entity);
    }
}
