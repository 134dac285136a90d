/*
 * Checks whether the listed entities have been picked up, meaning PickupCount above zero. The
 * results are combined as all of them (And) or any of them (Or).
 */
using LitJson;

namespace HOGFramework.model.scenario.condition {
    public class PickedUp : ScenarioCondition {

        public string Operator;
        public Entity[] entities;

        public PickedUp() {
        }

        public override bool Check() {
            bool result;

            // Only the exact string "Or" selects any-of; every other value acts as And. With an
            // empty array, Or fails and And passes.
            if (Operator == "Or") {
                result = false;
                for (int i = 0; i < entities.Length; i++) {
                    // Neither loop stops early; every entity's count is read.
                    result |= entities[i].PickupCount > 0;
                }
            } else {
                result = true;
                for (int i = 0; i < entities.Length; i++) {
                    result &= entities[i].PickupCount > 0;
                }
            }

            return result;
        }

        public override void LoadFromJson(JsonData data, CustomCollections.IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);

            // Operator is reset to And on each load and read only in the array form; a single
            // entity string ignores any "Operator" key.
            Operator = "And";

            if (data["Entity"].IsArray) {
                JsonData entityJsons = data["Entity"];
                entities = new Entity[entityJsons.Count];
                for (int i = 0; i < entityJsons.Count; i++) {
                    entities[i] = HOGFramework.model.Entity.FromString(entityJsons[i].ToString(), locationResolver);
                }

                if (data.Exists("Operator")) {
                    Operator = data.AsString("Operator", "And");
                }
            } else {
                entities = new Entity[] { HOGFramework.model.Entity.FromString(data["Entity"].ToString(), locationResolver) };
            }
        }

        public override JsonData SaveToJson() {
            var result = base.SaveToJson();
            // A single entity is written as a plain string without Operator. With one entity, And
            // and Or give the same result, so nothing is lost.
            if (entities.Length == 1) {
                result["Entity"] = entities[0].ToString();
            } else {
                JsonData entityJsons = new JsonData(JsonType.Array);
                for (int i = 0; i < entities.Length; i++) {
                    entityJsons.Add(entities[i].ToString());
                }
                result["Entity"] = entityJsons;
                result["Operator"] = Operator;
            }
            return result;
        }

    }
}
