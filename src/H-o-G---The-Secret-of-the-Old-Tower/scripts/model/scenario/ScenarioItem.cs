/*
 * Holds one scenario rule and converts it to and from JSON. The rule is made of an action, an
 * optional condition, an ordered list of reactions and a default flag. Scenario matches an item by
 * comparing its action by value, then checks the condition, treating null as always true, and
 * appends the reactions in their stored order. The typed lookups let callers pick out reactions of
 * one kind without casting the whole list.
 */
using CustomCollections;
using LitJson;

namespace HOGFramework.model.scenario {
    /// <summary>
    /// One rule of the scenario: when Action is done and Condition holds, Reactions are given.
    /// JSON: {"Action": Action, "Condition"?: Condition, "Reactions": [Reaction], "Default"?: bool}.
    /// A default item is consulted only when no other item answers the action.
    /// </summary>
    public class ScenarioItem {

        private ScenarioAction action;
        private ScenarioCondition condition;
        private List<ScenarioReaction> reactions = new List<ScenarioReaction>();

        public ScenarioItem() {
        }

        /// <summary>
        /// Builds an item with exactly one reaction; Default stays false, and a null condition
        /// means the rule always applies.
        /// </summary>
        public ScenarioItem(ScenarioReaction reaction, ScenarioAction action, ScenarioCondition condition) {
            reactions.Add(reaction);
            this.action = action;
            this.condition = condition;
        }

        public ScenarioAction Action {
            get { return action; }
        }

        public ScenarioCondition Condition {
            get { return condition; }
        }

        public IImmutableList<ScenarioReaction> Reactions {
            get { return reactions; }
        }

        public bool Default { get; private set; }

        /// <summary>
        /// Returns the first reaction, in list order, that is T or derives from T; returns null
        /// when none matches.
        /// </summary>
        public T GetSpecificReaction<T>() where T : ScenarioReaction {
            foreach (var reaction in reactions) {
                if (reaction is T) {
                    return (T)reaction;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects every match in list order; the result is an empty array, never null, when
        /// nothing matches.
        /// </summary>
        public T[] GetSpecificReactions<T>() where T : ScenarioReaction {
            var result = new List<T>();
            foreach (var reaction in reactions) {
                if (reaction is T) {
                    result.Add((T)reaction);
                }
            }
            return result.ToArray();
        }

        public void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            // Every field is overwritten, not merged, so reloading an item keeps nothing from an
            // earlier load. A missing "Condition" key clears the condition to null.
            action = ScenarioAction.CreateFromJson(data["Action"], locationResolver);
            condition = data.Exists("Condition") ? ScenarioCondition.CreateFromJson(data["Condition"], locationResolver) : null;
            reactions.Clear();
            if (data.Exists("Reactions")) {
                for (int i = 0; i < data["Reactions"].Count; i++) {
                    reactions.Add(ScenarioReaction.CreateFromJson(data["Reactions"][i], locationResolver));
                }
            }
            // SaveToJson writes "Default" only when it is true, so this false fallback is what
            // restores the flag on a round trip.
            Default = data.AsBool("Default", false);
        }

        public JsonData SaveToJson() {
            var data = new JsonData(JsonType.Object);
            data["Action"] = action.SaveToJson();
            if (condition != null) {
                data["Condition"] = condition.SaveToJson();
            }
            data["Reactions"] = new JsonData(JsonType.Array);
            foreach (var reaction in reactions) {
                data["Reactions"].Add(reaction.SaveToJson());
            }
            // Omitting the flag when false keeps saved JSON identical to the hand-written form,
            // where the key is optional.
            if (Default) {
                data["Default"] = true;
            }
            return data;
        }

    }
}
