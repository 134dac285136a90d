/*
 * Loads a Unity level by name, either queued as a LoadLevelState on the topmost location's main
 * channel or at once through Application.LoadLevel.
 */
using FlatFramework;
using UnityEngine;
using HOGFramework.model.scenario.reaction;

public class LoadLevelScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(LoadLevel reaction)
    {
        if (reaction.Enqueue)
            HOGFramework.model.Player.currentPlayer.TopmostLocation.LocationScript.MainChannel.Enqueue(new LoadLevelState(HOGFramework.model.Player.currentPlayer.TopmostLocation, reaction.Name));
        else
            Application.LoadLevel(reaction.Name);
    }
}
