/*
 * Stores a named meta property value on the location, overwriting any earlier value under that
 * name.
 */
using HOGFramework.model.scenario.reaction;

public class SetMetaPropertyScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(SetMetaProperty reaction)
    {
        reaction.Location.MetaProperties[reaction.Name] = reaction.Value;
    }
}
