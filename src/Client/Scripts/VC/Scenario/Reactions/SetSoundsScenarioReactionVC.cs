/*
 * Changes a location's looped effects and music URLs, either queued as a SetSoundsState on that
 * location's channel or applied at once.
 */
using HOGFramework.model.scenario.reaction;

public class SetSoundsScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(SetSounds reaction)
    {
        if (reaction.Enqueue)
            reaction.Location.LocationScript.MainChannel.Enqueue(new SetSoundsState(reaction.Location, reaction.SfxURL,
                reaction.MusicURL));
        else
        {
            // Both URLs are stored before the current location's music and ambience are restarted.
            reaction.Location.LoopedSfxURL = reaction.SfxURL;
            reaction.Location.MusicURL = reaction.MusicURL;
            GameController.Instance.StartCurrentLocationMusicAndAmbient();
        }
    }
}
