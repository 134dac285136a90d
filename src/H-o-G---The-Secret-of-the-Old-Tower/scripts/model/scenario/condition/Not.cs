/*
 * Negates a single child condition loaded from the "Condition" key, for both Check and
 * FeasibleCheck.
 */
using LitJson;

namespace HOGFramework.model.scenario.condition {
    public class Not : ScenarioCondition {

        private ScenarioCondition condition;

        public Not() {
        }

        public ScenarioCondition Condition {
            get { return condition; }
        }

        public override bool Check() {
            return !condition.Check();
        }

        public override bool FeasibleCheck() {
            // FeasibleCheck is negated as well. For example, Not wrapping a Cursor on entity e is
            // feasible only while e is not in the inventory.
            return !condition.FeasibleCheck();
        }

        public override void LoadFromJson(JsonData data, CustomCollections.IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            condition = CreateFromJson(data["Condition"], locationResolver);
        }

        public override JsonData SaveToJson() {
            var result = base.SaveToJson();
            result["Condition"] = condition.SaveToJson();
            return result;
        }

    }
}
