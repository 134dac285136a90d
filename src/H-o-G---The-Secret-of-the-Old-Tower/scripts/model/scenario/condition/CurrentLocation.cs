/*
 * Passes when the current player's location equals Location, using the == operator.
 */
using LitJson;

namespace HOGFramework.model.scenario.condition {
    public class CurrentLocation : ScenarioCondition {

        public Location Location;

        public CurrentLocation() {
        }

        public CurrentLocation(Location location) {
            Location = location;
        }

        public override bool Check() {
            return Player.currentPlayer.CurrentLocation == Location;
        }

        public override void LoadFromJson(JsonData data, CustomCollections.IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            // Location is resolved by ID through locationResolver. A missing key leaves it null,
            // and SaveToJson then writes no key.
            Location = data.Exists("Location") ? locationResolver[data["Location"].ToString()] : null;
        }

        public override JsonData SaveToJson() {
            var result = base.SaveToJson();
            if (Location != null) {
                result["Location"] = Location.ID;
            }
            return result;
        }

    }
}
