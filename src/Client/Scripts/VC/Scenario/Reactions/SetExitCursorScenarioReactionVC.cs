/*
 * Sets the game cursor to the exit cursor CursorContainer returns for the reaction's Direction and
 * Caption.
 */
using HOGFramework.model.scenario.reaction;

public class SetExitCursorScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(SetExitCursor reaction)
    {
        GameController.Instance.Cursor = GameController.Instance.CursorContainer.GetExit(reaction.Direction, reaction.Caption);
    }
}
