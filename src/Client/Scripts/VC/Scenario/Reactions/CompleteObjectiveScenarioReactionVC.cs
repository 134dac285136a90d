/*
 * Marks an objective complete on the current player, either now or, with Enqueue set, as a queued
 * step on the topmost location's main channel.
 */
using HOGFramework.model.scenario.reaction;

public class CompleteObjectiveScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(CompleteObjective reaction)
    {
        if (reaction.Enqueue)
            HOGFramework.model.Player.currentPlayer.TopmostLocation.LocationScript.MainChannel.AddCompleteObjective(reaction.ID);
        else
            HOGFramework.model.Player.currentPlayer.CompleteObjective(reaction.ID);
    }
}
