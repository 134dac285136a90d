/*
 * Adds an entry to the current player's journal, passing the reaction's Silent flag through
 * unchanged.
 */
using HOGFramework.model.scenario.reaction;

public class AddJournalEntryScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(AddJournalEntry reaction)
    {
        HOGFramework.model.Player.currentPlayer.AddJournalEntry(reaction.Entry, reaction.Silent);
    }
}
