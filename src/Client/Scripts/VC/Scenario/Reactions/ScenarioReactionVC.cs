/*
 * Routes a reaction to the static Invoke of the class named after its runtime type plus
 * ScenarioReactionVC, found by reflection; handler classes derive from this one and overload
 * Invoke.
 */
using System;
using HOGFramework.model.scenario;

public class ScenarioReactionVC
{
    public static void Invoke(ScenarioReaction reaction)
    {
        // A null reaction is ignored.
        if (reaction == null)
            return;

        // For example an AddJournalEntry reaction resolves to
        // AddJournalEntryScenarioReactionVC.Invoke(AddJournalEntry).
        var vcType = Type.GetType(string.Format("{0}ScenarioReactionVC", reaction.GetType().Name));
        // Asking for the exact runtime parameter type picks the subclass overload rather than this
        // base Invoke(ScenarioReaction).
        var invocationMethod = vcType.GetMethod("Invoke",
                                                System.Reflection.BindingFlags.Static |
                                                System.Reflection.BindingFlags.Public, null,
                                                new Type[] {reaction.GetType()}, null);
        invocationMethod.Invoke(vcType, new object[] {reaction});
    }
}
