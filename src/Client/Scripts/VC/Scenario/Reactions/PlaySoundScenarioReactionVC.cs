/*
 * Plays a sound by ID and URL, either queued as a PlaySoundState on the topmost location's main
 * channel or at once through PlaySoundState.PlaySound.
 */
using HOGFramework.model.scenario.reaction;

public class PlaySoundScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(PlaySound reaction)
    {
        if (reaction.Enqueue)
            HOGFramework.model.Player.currentPlayer.TopmostLocation.LocationScript.MainChannel.Enqueue(new PlaySoundState(HOGFramework.model.Player.currentPlayer.TopmostLocation, reaction.ID, reaction.URL));
        else
            PlaySoundState.PlaySound(reaction.ID, reaction.URL);
    }
}
