/*
 * Reaction data naming an objective and a location, both kept as raw ID strings.
 */
using LitJson;

namespace HOGFramework.model.scenario.reaction {
    public class AddObjectiveToLocationMap : ScenarioReaction {

        public string ObjectiveID;
        public string Location;

        public AddObjectiveToLocationMap() {
        }

        public AddObjectiveToLocationMap(string objectiveId, string locationId) {
            ObjectiveID = objectiveId;
            Location = locationId;
        }

        public override void LoadFromJson(JsonData data, CustomCollections.IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            ObjectiveID = data["ObjectiveID"].ToString();
            // Location is not resolved through locationResolver here, so an unknown location ID is
            // not detected at load.
            Location = data["Location"].ToString();
        }

        public override JsonData SaveToJson() {
            var result = base.SaveToJson();
            result["ObjectiveID"] = ObjectiveID;
            result["Location"] = Location;
            return result;
        }

    }
}
