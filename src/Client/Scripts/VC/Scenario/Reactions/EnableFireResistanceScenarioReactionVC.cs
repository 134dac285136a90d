/*
 * Turns the current player's fire resistance on or off to match the reaction's Enabled flag.
 */
using FlatFramework;
using HOGFramework.model.scenario.reaction;

public class EnableFireResistanceScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(EnableFireResistance reaction)
    {
        HOGFramework.model.Player.currentPlayer.FireResistanceActive = reaction.Enabled;
    }
}
