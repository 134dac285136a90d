/*
 * Names a location and one of its animations to stop. The location is read as an ID through the
 * resolver and saved back as its ID.
 */
using CustomCollections;
using LitJson;

namespace HOGFramework.model.scenario.reaction {
    /// <summary>
    /// Stops a running animation of a location.
    /// </summary>
    public class StopAnimation : ScenarioReaction {

        public Location Location;
        public string Animation;

        public StopAnimation() {
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            // Both keys are read directly with no default, unlike optional keys such as "Speech"
            // or "FadeColor", which are guarded with Exists.
            Location = locationResolver[data["Location"].ToString()];
            Animation = data["Animation"].ToString();
        }

        public override JsonData SaveToJson() {
            var data = base.SaveToJson();
            data["Location"] = Location.ID;
            data["Animation"] = Animation;
            return data;
        }

    }
}
