/*
 * Passes when Player.IsDemo() equals Value. Value defaults to false, so a condition without
 * "Value" passes only outside demo mode.
 */
using LitJson;

namespace HOGFramework.model.scenario.condition {
    public class IsDemo : ScenarioCondition {

        public bool Value;

        public IsDemo() {
        }

        public override bool Check() {
            return Player.IsDemo() == Value;
        }

        public override void LoadFromJson(JsonData data, CustomCollections.IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            Value = data.AsBool("Value", false);
        }

        public override JsonData SaveToJson() {
            var result = base.SaveToJson();
            result["Value"] = Value;
            return result;
        }

    }
}
