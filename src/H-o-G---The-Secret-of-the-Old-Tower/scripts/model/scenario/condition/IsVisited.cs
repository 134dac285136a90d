/*
 * Compares Location.IsVisited with IsVisitedState. The JSON key is "IsVisited", and it defaults to
 * false, so a missing key means "not yet visited".
 */
using LitJson;

namespace HOGFramework.model.scenario.condition {
    public class IsVisited : ScenarioCondition {

        public Location Location;
        public bool IsVisitedState;

        public IsVisited() {
        }

        public override bool Check() {
            return Location.IsVisited == IsVisitedState;
        }

        public override void LoadFromJson(JsonData data, CustomCollections.IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            Location = locationResolver[data["Location"].ToString()];
            IsVisitedState = data.AsBool("IsVisited", false);
        }

        public override JsonData SaveToJson() {
            var result = base.SaveToJson();
            result["Location"] = Location.ID;
            result["IsVisited"] = IsVisitedState;
            return result;
        }

    }
}
