/*
 * Calls a method by name on a location's script object, either queued on that location's own main
 * channel or invoked at once through reflection.
 */
using System.Reflection;
using HOGFramework.model.scenario.reaction;

public class CallMethodScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(CallMethod reaction)
    {
        if (reaction.Enqueue)
            reaction.Location.LocationScript.MainChannel.AddMethodCall(reaction.Name, reaction.Params);
        else
        {
            var locationScript = reaction.Location.LocationScript;
            // Type.GetMethod with only a name looks among public methods; reaction.Params becomes
            // the argument array.
            var method = locationScript.GetType().GetMethod(reaction.Name);
            method.Invoke(locationScript, reaction.Params);
        }
    }
}
