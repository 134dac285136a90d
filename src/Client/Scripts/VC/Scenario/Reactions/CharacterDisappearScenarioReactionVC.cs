/*
 * Queues a character's disappearance on the topmost location's main channel; there is no immediate
 * path.
 */
using HOGFramework.model.scenario.reaction;

public class CharacterDisappearScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(CharacterDisappear reaction)
    {
        HOGFramework.model.Player.currentPlayer.TopmostLocation.LocationScript.MainChannel.AddCharacterDisappear(reaction.CharacterEntity);
    }
}
