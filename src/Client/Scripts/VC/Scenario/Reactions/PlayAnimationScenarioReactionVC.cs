/*
 * Plays a location animation, queued on that location's main channel with standalone and
 * mouse-blocking options, or started at once on its LocationVC.
 */
using HOGFramework.model.scenario.reaction;

public class PlayAnimationScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(PlayAnimation reaction)
    {
        if (reaction.Enqueue)
            reaction.Location.LocationScript.MainChannel.AddLocAnimation(reaction.Animation, reaction.Standalone, reaction.BlockMouseInput);
        else
        {
            // The immediate path ignores Standalone and BlockMouseInput.
            LocationVC locationVC = GameController.Instance.GetLocationVC(reaction.Location);
            locationVC.PlayAnimation(reaction.Animation);
        }
    }
}
