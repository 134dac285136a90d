/*
 * Maps an objective ID to a location in the static Map table, overwriting any earlier entry for
 * that ID.
 */
using HOGFramework.model.scenario.reaction;

public class AddObjectiveToLocationMapScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(AddObjectiveToLocationMap reaction)
    {
        Map.ObjectiveToLocationMap[reaction.ObjectiveID] = reaction.Location;
    }
}
