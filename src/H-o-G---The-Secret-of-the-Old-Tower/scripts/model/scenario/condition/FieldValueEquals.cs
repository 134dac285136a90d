/*
 * Reads a named field from Location's LocationScript through reflection and compares its value
 * with the string Value. bool fields get a boolean comparison; every other type is compared as
 * text.
 */
using LitJson;
using CustomCollections;
using System;
using System.Reflection;

namespace HOGFramework.model.scenario.condition {
    public class FieldValueEquals : ScenarioCondition {

        public Location Location;
        public string Name;
        public string Value;

        public FieldValueEquals() {
        }

        public FieldValueEquals(Location location, string name, string value) {
            Location = location;
            Name = name;
            Value = value;
        }

        public override bool Check() {
            LocationScript locationScript = Location.LocationScript;

            // The lookup ignores case and matches public or non-public instance fields.
            FieldInfo fieldInfo = locationScript.GetType().GetField(Name, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);

            if (fieldInfo == null) {
                // Throws rather than returning false, so a misnamed field fails loudly when the
                // condition is checked.
                throw new Exception(string.Format("Field \"{0}\" is not found in location {1}", Name, Location.ID));
            }

            if (fieldInfo.FieldType == typeof(bool)) {
                // Value is parsed with Convert.ToBoolean, which accepts "true" or "False" in any
                // case; other text throws FormatException.
                return fieldInfo.GetValue(locationScript).Equals(Convert.ToBoolean(Value));
            }

            // The field value is turned into a string with the invariant culture and compared
            // case-sensitively, so a float 1.5 becomes "1.5" on any locale. A null field value
            // becomes the empty string.
            return Value.Equals(Convert.ToString(fieldInfo.GetValue(locationScript), System.Globalization.CultureInfo.InvariantCulture));
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            Location = locationResolver[data["Location"].ToString()];
            Name = data["Name"].ToString();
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
