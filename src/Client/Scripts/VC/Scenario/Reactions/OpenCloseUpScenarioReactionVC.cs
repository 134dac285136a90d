/*
 * Marks the reaction's location as the player's current close-up; ExitCloseUp sets it back to
 * null.
 */
using HOGFramework.model.scenario.reaction;

public class OpenCloseUpScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(OpenCloseUp reaction)
    {
        HOGFramework.model.Player.currentPlayer.CurrentCloseUpLocation = reaction.Location;
    }
}
