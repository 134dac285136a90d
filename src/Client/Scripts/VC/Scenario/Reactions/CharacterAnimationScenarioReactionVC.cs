/*
 * Queues a character animation state on the topmost location's main channel; there is no immediate
 * path.
 */
using HOGFramework.model.scenario.reaction;

public class CharacterAnimationScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(CharacterAnimation reaction)
    {
        HOGFramework.model.Player.currentPlayer.TopmostLocation.LocationScript.MainChannel.Enqueue(new CharacterAnimationState(HOGFramework.model.Player.currentPlayer.TopmostLocation, reaction.CharacterEntity, reaction.AnimationType));
    }
}
