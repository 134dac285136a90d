/*
 * Resets the game cursor, passing the reaction's ReturnToInventory flag through to
 * GameController.ResetCursor.
 */
using HOGFramework.model.scenario.reaction;

public class DetachFromCursorScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(DetachFromCursor reaction)
    {
        GameController.Instance.ResetCursor(reaction.ReturnToInventory);
    }
}
