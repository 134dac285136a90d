/*
 * Sets the game cursor to the one stored in CursorContainer under the reaction's CursorType.
 */
using HOGFramework.model.scenario.reaction;

public class SetCursorScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(SetCursor reaction)
    {
        GameController.Instance.Cursor = GameController.Instance.CursorContainer[reaction.CursorType];
    }
}
