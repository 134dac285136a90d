/*
 * Stops an animation at once on the LocationVC of the reaction's location; there is no queued
 * path.
 */
using HOGFramework.model.scenario.reaction;

public class StopAnimationScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(StopAnimation reaction)
    {
        LocationVC locationVC = GameController.Instance.GetLocationVC(reaction.Location);
        locationVC.StopAnimation(reaction.Animation);
    }
}
