/*
 * Passes when Entity's location currently has an EntityListObjective and that objective reports
 * the entity as being on its current page. Any other objective type, or none, makes it fail.
 */
using LitJson;
using HOGFramework.model.location.objective;

namespace HOGFramework.model.scenario.condition {
    public class IsOnCurrentPage : ScenarioCondition {

        public Entity Entity;

        public IsOnCurrentPage() {
        }

        public override bool Check() {
            // The type test comes first because only EntityListObjective has the page check.
            if (!(Entity.Location.CurrentObjective is EntityListObjective)) {
                return false;
            }

            var objective = Entity.Location.CurrentObjective as EntityListObjective;
            return objective.IsOnCurrentPage(Entity);
        }

        public override void LoadFromJson(JsonData data, CustomCollections.IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            Entity = HOGFramework.model.Entity.FromString(data["Entity"].ToString(), locationResolver);
        }

        public override JsonData SaveToJson() {
            var result = base.SaveToJson();
            result["Entity"] = Entity.ToString();
            return result;
        }

    }
}
