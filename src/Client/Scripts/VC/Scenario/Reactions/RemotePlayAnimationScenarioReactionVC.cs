/*
 * Queues an animation of one location on the main channel of another location, EnqueueInLocation,
 * rather than on the animation's own location.
 */
using HOGFramework.model.scenario.reaction;

public class RemotePlayAnimationScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(RemotePlayAnimation reaction)
    {
        reaction.EnqueueInLocation.LocationScript.MainChannel.AddRemoteLocAnimation(reaction.Location, reaction.Animation);
    }
}
