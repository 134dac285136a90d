/*
 * Queues showing the talisman on the topmost location's main channel; the reaction carries no
 * data.
 */
using HOGFramework.model.scenario.reaction;

public class ShowTalismanScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(ShowTalisman reaction)
    {
        HOGFramework.model.Player.currentPlayer.TopmostLocation.LocationScript.MainChannel.AddShowTalisman();
    }
}
