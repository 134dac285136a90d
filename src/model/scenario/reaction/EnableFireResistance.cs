/*
 * Defines a reaction that turns fire resistance on or off. Its one boolean is read through AsBool
 * and written under the same key "Enabled"; equality is left to the base class.
 */
using CustomCollections;
using HOGFramework.systems;
using LitJson;

namespace HOGFramework.model.scenario.reaction {
    public class EnableFireResistance : ScenarioReaction {
        public bool Enabled;

        public EnableFireResistance() {
        }

        public EnableFireResistance(bool enabled) {
            Enabled = enabled;
        }

        public override void LoadFromJson(JsonData data, 
            IImmutableDictionary<string, Location> locationResolver) {

            base.LoadFromJson(data, locationResolver);
            Enabled = data.AsBool("Enabled");
        }

        public override JsonData SaveToJson() {
            JsonData data = base.SaveToJson();
            data["Enabled"] = Enabled;
            return data;
        }
    }
}
