/*
 * Shows the player's thought as text, either queued as player speech on the topmost location's
 * channel or at once as a text hint.
 */
using HOGFramework.model.scenario.reaction;

public class ThinkScenarioReactionVC : ScenarioReactionVC
{
    static string FormatThought(Think reaction)
    {
        // When Speech is set, the text is wrapped in quotes after a fixed prefix; otherwise it
        // passes through unchanged.
        return reaction.Speech ? string.Format("µ  \"{0}\"", reaction.Thought) : reaction.Thought;
    }

    public static void Invoke(Think reaction)
    {
        if (reaction.Enqueue)
            HOGFramework.model.Player.currentPlayer.TopmostLocation.LocationScript.MainChannel.AddPlayerSpeech(FormatThought(reaction));
        else
            GameController.Instance.ShowTextHint(FormatThought(reaction));
    }
}
