/*
 * Holds the single ScenarioVC, which looks up the reactions the current player's scenario has for
 * an action and dispatches each one in order through ScenarioReactionVC.
 */
using System;
using System.Collections.Generic;
using FlatFramework;
using HOGFramework;
using UnityEngine;
using HOGFramework.model.scenario;
using Exception = System.Exception;
using Object = UnityEngine.Object;

public class ScenarioVC : CustomMonoBehaviour
{
    public static ScenarioVC Instance { get; private set; }
    /// <summary>
    /// Read from the current player on each access, so a new player's scenario is used without
    /// resetting this object.
    /// </summary>
    public HOGFramework.model.Scenario Scenario { get { return HOGFramework.model.Player.currentPlayer.Scenario; } }

    public void Action(ScenarioAction action)
    {
        var reactions = Scenario.GetReaction(action);
        InvokeReaction(reactions);
    }
    
    public void InvokeReaction(ScenarioReaction reaction)
    {
        ScenarioReactionVC.Invoke(reaction);
    }

    public void InvokeReaction(IEnumerable<ScenarioReaction> reactions)
    {
        foreach (var reaction in reactions)
            InvokeReaction(reaction);
    }

    public void Awake()
    {
        // A second instance throws in Awake; Instance is set only here and is never cleared.
        if (Instance != null)
            throw new Exception("Error");
        Instance = this;
    }
}
