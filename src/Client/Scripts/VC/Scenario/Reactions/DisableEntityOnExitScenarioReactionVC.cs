/*
 * Queues, on the topmost location's main channel, a step that disables the given entity on exit.
 */
using HOGFramework.model.scenario.reaction;

public class DisableEntityOnExitScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(DisableEntityOnExit reaction)
    {
        HOGFramework.model.Player.currentPlayer.TopmostLocation.LocationScript.MainChannel.AddEntityDisablingOnExit(reaction.Entity);
    }
}
