/*
 * Moves the player to another location, either as a queued step on the topmost location's main
 * channel or at once.
 */
using FlatFramework;
using HOGFramework.model.scenario.reaction;

public class GoToLocationScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(GoToLocation reaction)
    {
        if (reaction.Enqueue)
            HOGFramework.model.Player.currentPlayer.TopmostLocation.LocationScript.MainChannel.AddGoToLocation(reaction.Location.ID, reaction.FadeColor);
        else
        {
			// The fade color is stored on GameController before GoToLocation is called.
			GameController.Instance.FadeColor = reaction.FadeColor;
			HOGFramework.model.Player.currentPlayer.GoToLocation(reaction.Location.ID);
        }
    }
}
