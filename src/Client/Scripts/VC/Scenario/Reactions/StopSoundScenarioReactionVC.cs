/*
 * Stops a sound by ID, either queued as a StopSoundState on the topmost location's main channel or
 * at once through PlaySoundState.StopSound.
 */
using HOGFramework.model.scenario.reaction;

public class StopSoundScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(StopSound reaction)
    {
        if (reaction.Enqueue)
            HOGFramework.model.Player.currentPlayer.TopmostLocation.LocationScript.MainChannel.Enqueue(new StopSoundState(HOGFramework.model.Player.currentPlayer.TopmostLocation, reaction.ID));
        else
            PlaySoundState.StopSound(reaction.ID);
    }
}
