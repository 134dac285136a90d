/*
 * Queues a character's speech, with its text and voiceover URL, on the topmost location's main
 * channel.
 */
using HOGFramework.model.scenario.reaction;

public class SpeechScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(Speech reaction)
    {
        HOGFramework.model.Player.currentPlayer.TopmostLocation.LocationScript.MainChannel.AddCharacterSpeech(reaction.Character, reaction.Text, reaction.VoiceoverUrl);
    }
}
