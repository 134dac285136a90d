/*
 * Sets whether the topmost close-up may be closed, either queued as a state on the topmost
 * location's main channel or applied now to the topmost location VC.
 */
using HOGFramework.model.scenario.reaction;

public class AllowCloseUpClosingScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(AllowCloseUpClosing reaction)
    {
        if (reaction.Enqueue)
            HOGFramework.model.Player.currentPlayer.TopmostLocation.LocationScript.MainChannel.Enqueue(new AllowCloseUpClosingState(HOGFramework.model.Player.currentPlayer.TopmostLocation, reaction.AllowClosing));
        else if (GameController.Instance.GetTopmostLocationVC() is CloseupVC)
            (GameController.Instance.GetTopmostLocationVC() as CloseupVC).SetAllowClosing(reaction.AllowClosing);
        else if (GameController.Instance.GetTopmostLocationVC() is CloseupPuzzleVC)
            (GameController.Instance.GetTopmostLocationVC() as CloseupPuzzleVC).SetAllowClosing(reaction.AllowClosing);
    }
}
