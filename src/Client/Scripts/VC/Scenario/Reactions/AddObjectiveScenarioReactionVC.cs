/*
 * Adds a new objective to the current player, either at once or, when Enqueue is set, as a step
 * queued on the topmost location script's main channel.
 */
using HOGFramework.model.scenario.reaction;

public class AddObjectiveScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(AddObjective reaction)
    {
        if (reaction.Enqueue)
            HOGFramework.model.Player.currentPlayer.TopmostLocation.LocationScript.MainChannel.AddAddObjective(reaction.ID, reaction.Text);
        else
            HOGFramework.model.Player.currentPlayer.AddNewObjective(reaction.ID, reaction.Text);
    }
}
