using CustomCollections;
using LitJson;

namespace HOGFramework.model.scenario {
    /// <summary>
    /// What the game does in answer to an action; carried out by the matching "<Type>ScenarioReactionVC".
    /// </summary>
    public abstract class ScenarioReaction {

        public static ScenarioReaction CreateFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            var reaction = ScenarioFactory.Create<ScenarioReaction>(data, "reaction");
            reaction.LoadFromJson(data, locationResolver);
            return reaction;
        }

        public virtual void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
        }

        public virtual JsonData SaveToJson() {
            var data = new JsonData(JsonType.Object);
            data["Type"] = GetType().Name;
            return data;
        }

        /// <summary>
        /// Two reactions are equal when they are of the same type and save to the same JSON.
        /// </summary>
        public override bool Equals(object obj) {
            var other = obj as ScenarioReaction;
            return other != null
                && other.GetType() == GetType()
                && other.SaveToJson().ToJson() == SaveToJson().ToJson();
        }

        public override int GetHashCode() {
            return GetType().GetHashCode();
        }

    }
}
