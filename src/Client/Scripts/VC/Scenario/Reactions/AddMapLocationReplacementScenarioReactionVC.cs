/*
 * Records on the current player that map location ID is replaced by NewID, optionally marked as
 * visited.
 */
using HOGFramework.model.scenario.reaction;

public class AddMapLocationReplacementScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(AddMapLocationReplacement reaction)
    {
        HOGFramework.model.Player.currentPlayer.AddMapLocationReplacement(reaction.ID, reaction.NewID, reaction.MarkAsVisited);
    }
}
