/*
 * Compares Entity's appearance-enabled flag and performance-enabled flag with expected values.
 * Each flag is compared only when its key was present in the JSON; with neither key present, the
 * condition always passes.
 */
using LitJson;

namespace HOGFramework.model.scenario.condition {
    public class EntityState : ScenarioCondition {

        public Entity Entity;

        /// <summary>
        /// The Check flags record whether each key was present. SaveToJson writes a key only when
        /// its flag is set, so "not checked" stays distinct from "expected false" across a round
        /// trip.
        /// </summary>
        public bool CheckAppearenceEnabled;
        public bool CheckPerformanceEnabled;

        public bool AppearenceEnabled;
        public bool PerformanceEnabled;

        public EntityState() {
        }

        public override bool Check() {
            // Example: JSON with only AppearenceEnabled false passes whenever the appearance is
            // disabled, whatever the performance state.
            return ((!CheckAppearenceEnabled) || (Entity.LocationAppearence.Enabled == AppearenceEnabled))
                   && ((!CheckPerformanceEnabled) || (Entity.LocationAppearence.Performance.Enabled == PerformanceEnabled));
        }

        public override void LoadFromJson(JsonData data, CustomCollections.IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);

            Entity = HOGFramework.model.Entity.FromString(data["Entity"].ToString(), locationResolver);

            CheckAppearenceEnabled = data.Exists("AppearenceEnabled");
            if (CheckAppearenceEnabled) {
                AppearenceEnabled = data["AppearenceEnabled"].AsBool();
            }

            CheckPerformanceEnabled = data.Exists("PerformanceEnabled");
            if (CheckPerformanceEnabled) {
                PerformanceEnabled = data["PerformanceEnabled"].AsBool();
            }
        }

        public override JsonData SaveToJson() {
            var result = base.SaveToJson();

            result["Entity"] = Entity.ToString();

            if (CheckAppearenceEnabled) {
                result["AppearenceEnabled"] = AppearenceEnabled;
            }

            if (CheckPerformanceEnabled) {
                result["PerformanceEnabled"] = PerformanceEnabled;
            }

            return result;
        }

    }
}
