/*
 * Defines a reaction with no fields of its own; its type alone carries meaning, and JSON handling
 * comes from ScenarioReaction.
 */
using CustomCollections;
using LitJson;

namespace HOGFramework.model.scenario.reaction {
    public class ShowTalisman : ScenarioReaction {
    }
}
