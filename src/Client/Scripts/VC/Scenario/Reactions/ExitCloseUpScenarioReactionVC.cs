/*
 * Leaves the current close-up, either as a queued step on the topmost location's main channel or
 * at once by clearing the player's close-up and moving to the target location.
 */
using HOGFramework.model.scenario.reaction;

public class ExitCloseUpScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(ExitCloseUp reaction)
    {
        if (reaction.Enqueue)
            HOGFramework.model.Player.currentPlayer.TopmostLocation.LocationScript.MainChannel.AddExitCloseUp(reaction.Location, reaction.FadeColor);
        else
        {
            HOGFramework.model.Player.currentPlayer.CurrentCloseUpLocation = null;
            // With a null Location the close-up is still cleared, but no move happens and the fade
            // color is left alone.
            if (reaction.Location != null)
            {
                GameController.Instance.FadeColor = reaction.FadeColor;
                HOGFramework.model.Player.currentPlayer.GoToLocation(reaction.Location.ID);
            }
        }
    }
}
