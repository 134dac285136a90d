/*
 * Tests whether Entity appears in its own location's EntitiesToDisable list and compares that
 * result with Value. With Value false, the condition passes only when the entity is not queued.
 */
using CustomCollections;
using LitJson;

namespace HOGFramework.model.scenario.condition {
    public class EnqueuedToDisable : ScenarioCondition {

        public Entity Entity;
        public bool Value;

        public EnqueuedToDisable() {
        }

        public override bool Check() {
            return Entity.Location.EntitiesToDisable.Contains(Entity) == Value;
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            Entity = HOGFramework.model.Entity.FromString(data["Entity"].ToString(), locationResolver);
            // Value defaults to true when absent, so the plain form means "is queued to disable".
            Value = data.AsBool("Value", true);
        }

        public override JsonData SaveToJson() {
            var result = base.SaveToJson();
            result["Entity"] = Entity.ToString();
            result["Value"] = Value;
            return result;
        }

    }
}
