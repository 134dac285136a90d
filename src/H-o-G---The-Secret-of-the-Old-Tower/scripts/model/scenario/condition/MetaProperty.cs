/*
 * Compares a named string entry in Location.MetaProperties with Value. A missing entry counts as
 * equal to a null or empty Value.
 */
using LitJson;

#pragma warning disable 108,114

namespace HOGFramework.model.scenario.condition {
    public class MetaProperty : ScenarioCondition {

        public Location Location;
        public string Name;
        public string Value;

        public MetaProperty() {
        }

        public MetaProperty(Location location, string name, string value) {
            Location = location;
            Name = name;
            Value = value;
        }

        public override bool Check() {
            string storedValue = string.Empty;
            if (Location.MetaProperties.ContainsKey(Name)) {
                storedValue = Location.MetaProperties[Name];
            }

            // Examples: stored "open" with Value "open" passes. Absent with Value "" passes.
            // Stored "" with Value "" passes through the first branch. Absent with Value "open"
            // fails.
            return (Location.MetaProperties.ContainsKey(Name) && storedValue == Value) ||
                   ((!Location.MetaProperties.ContainsKey(Name)) && string.IsNullOrEmpty(Value));
        }

        public override void LoadFromJson(JsonData data, CustomCollections.IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            Location = locationResolver[data["Location"].ToString()];
            Name = data["Name"].ToString();
            // Value is always required in JSON, so the empty form is written as an empty string.
            Value = data["Value"].ToString();
        }

        public override JsonData SaveToJson() {
            var result = base.SaveToJson();
            result["Location"] = Location.ID;
            result["Name"] = Name;
            result["Value"] = Value;
            return result;
        }

    }
}
