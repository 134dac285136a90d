/*
 * Plays cue music from a URL, either queued as a state on the given location's main channel or at
 * once through AudioManager.
 */
using HOGFramework.model.scenario.reaction;

public class PlayCueMusicScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(PlayCueMusic reaction)
    {
        if (reaction.Enqueue)
            reaction.Location.LocationScript.MainChannel.Enqueue(new PlayCueMusicState(reaction.Location, reaction.URL));
        else
            AudioManager.Instance.PlayCueMusic(reaction.URL);
    }
}
