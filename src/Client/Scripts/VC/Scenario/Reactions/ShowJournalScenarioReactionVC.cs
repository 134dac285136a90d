/*
 * Queues opening the journal at the reaction's OpenAtEntry on the topmost location's main channel.
 */
using HOGFramework.model.scenario.reaction;

public class ShowJournalScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(ShowJournal reaction)
    {
        HOGFramework.model.Player.currentPlayer.TopmostLocation.LocationScript.MainChannel.AddShowJournal(reaction.OpenAtEntry);
    }
}
