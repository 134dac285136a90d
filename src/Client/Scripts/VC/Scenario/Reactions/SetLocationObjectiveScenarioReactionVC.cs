/*
 * Sets the current objective of the reaction's location by name.
 */
using HOGFramework.model.scenario.reaction;

public class SetLocationObjectiveScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(SetLocationObjective reaction)
    {
        reaction.Location.SetCurrentObjective(reaction.Name);
    }
}
