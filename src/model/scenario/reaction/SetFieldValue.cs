/*
 * Defines a reaction that assigns a string value to a named field in a location. The location goes
 * to JSON as its ID and is resolved back through the resolver. Name and Value are required keys
 * kept as plain strings.
 */
using CustomCollections;
using HOGFramework.systems;
using LitJson;

namespace HOGFramework.model.scenario.reaction {
    public class SetFieldValue : ScenarioReaction {

        public Location Location;
        public string Name;
        public string Value;

        public SetFieldValue() {
        }

        public override void LoadFromJson(JsonData data, 
            IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);

            Location = locationResolver[data["Location"].ToString()];
            Name = data["Name"].ToString();
            // The value stays as text here; this class does no type conversion.
            Value = data["Value"].ToString();
        }

        public override JsonData SaveToJson() {
            JsonData data = base.SaveToJson();
            data["Location"] = Location.ID;
            data["Name"] = Name;
            data["Value"] = Value;
            return data;
        }
    }
}
