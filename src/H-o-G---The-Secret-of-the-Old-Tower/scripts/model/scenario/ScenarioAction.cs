using CustomCollections;
using LitJson;

namespace HOGFramework.model.scenario {
    /// <summary>
    /// What the player does (click an entity, open the map, enter a location...).
    /// Scenario items and tutorial items are matched against it by value.
    /// </summary>
    public abstract class ScenarioAction {

        public static ScenarioAction CreateFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            var action = ScenarioFactory.Create<ScenarioAction>(data, "action");
            action.LoadFromJson(data, locationResolver);
            return action;
        }

        /// <summary>
        /// Whether the player can do this action now.
        /// </summary>
        public virtual bool GetIsFeasible() {
            return true;
        }

        public virtual void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
        }

        public virtual JsonData SaveToJson() {
            var data = new JsonData(JsonType.Object);
            data["Type"] = GetType().Name;
            return data;
        }

        public override bool Equals(object obj) {
            return obj != null && obj.GetType() == GetType();
        }

        public override int GetHashCode() {
            return GetType().GetHashCode();
        }

    }
}
