/*
 * Defines a reaction that names an objective for a location. The location is written as its ID and
 * resolved through the resolver on load. No constructor sets the fields, so an instance is filled
 * by LoadFromJson or by direct field assignment.
 */
using CustomCollections;
using HOGFramework.systems;
using LitJson;
using UnityEngine;

namespace HOGFramework.model.scenario.reaction {
    public class SetLocationObjective : ScenarioReaction {

        public Location Location;
        public string Name;

        public SetLocationObjective() {
        }

        public override void LoadFromJson(JsonData data,
            IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);

            // The "Location" value must be an ID present in locationResolver, which is the value
            // SaveToJson writes.
            Location = locationResolver[data["Location"].ToString()];
            Name = data["Name"].ToString();
        }

        public override JsonData SaveToJson() {
            JsonData data = base.SaveToJson();

            data["Location"] = Location.ID;
            data["Name"] = Name;

            return data;
        }
    }
}
