/*
 * Turns an entity's location appearance and its performance on or off, each only when its Change
 * flag is set, queued as a SetEntityModeState or applied now.
 */
using HOGFramework.model.scenario.reaction;

public class SetEntityStateScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(SetEntityState reaction)
    {
        // The queued state gets null in place of any value whose Change flag is off.
        if (reaction.Enqueue)
            HOGFramework.model.Player.currentPlayer.TopmostLocation.LocationScript.MainChannel.Enqueue(new SetEntityModeState(HOGFramework.model.Player.currentPlayer.TopmostLocation, reaction.Entity, reaction.ChangeAppearenceEnabled ? (bool?)reaction.AppearenceEnabled : null, reaction.ChangePerformanceEnabled ? (bool?)reaction.PerformanceEnabled : null));
        else
        {
            // When applied now, performance is set before appearance, and each is skipped when
            // LocationAppearence or its Performance is null.
            if (reaction.ChangePerformanceEnabled && reaction.Entity.LocationAppearence != null && reaction.Entity.LocationAppearence.Performance != null)
                reaction.Entity.LocationAppearence.Performance.Enabled = reaction.PerformanceEnabled;
            if (reaction.ChangeAppearenceEnabled && reaction.Entity.LocationAppearence != null)
                reaction.Entity.LocationAppearence.Enabled = reaction.AppearenceEnabled;
        }
    }
}
