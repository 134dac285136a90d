/*
 * Gives the None reaction a handler that does nothing, so dispatch still resolves it.
 */
using HOGFramework.model.scenario.reaction;

public class NoneScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(None reaction)
    {
    }
}
