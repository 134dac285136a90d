using CustomCollections;
using LitJson;

namespace HOGFramework.model.scenario.reaction {
    /// <summary>
    /// A reaction that takes the player to another location (a close-up or a new scene).
    /// </summary>
    public class SwitchLocation : Queueable {

        public Location Location;

        public SwitchLocation() {
        }

        public SwitchLocation(Location location) {
            Location = location;
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            Location = locationResolver[data["Location"].ToString()];
        }

        public override JsonData SaveToJson() {
            var data = base.SaveToJson();
            data["Location"] = Location.ID;
            return data;
        }

    }
}
