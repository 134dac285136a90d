/*
 * Combines child conditions loaded from a "Conditions" JSON array into a logical AND. Check and
 * FeasibleCheck stop at the first child that fails. An empty list passes both.
 */
using CustomCollections;
using LitJson;

namespace HOGFramework.model.scenario.condition {
    public class And : ScenarioCondition {
        private List<ScenarioCondition> conditions = new List<ScenarioCondition>();

        public And() {

        }

        public IImmutableList<ScenarioCondition> Conditions {
            get { return conditions; }
        }

        /// <summary>
        /// Returns the fail reactions of the first child that has any, in list order. Only when no
        /// child has them does it fall back to this condition's own fail reactions.
        /// </summary>
        public override IImmutableList<ScenarioReaction> FailReactions {
            get {
                foreach (var condition in conditions) {
                    if (condition.FailReactions.Count > 0) {
                        return condition.FailReactions;
                    }
                }
                return base.FailReactions;
            }
        }

        public override bool Check() {
            foreach (var condition in conditions) {
                if (!condition.Check()) {
                    return false;
                }
            }
            return true;
        }

        public override bool FeasibleCheck() {
            foreach (var condition in conditions) {
                if (!condition.FeasibleCheck()) {
                    return false;
                }
            }
            return true;
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            // Clearing first means a second load replaces the children instead of appending to
            // them.
            conditions.Clear();
            if (data.Exists("Conditions")) {
                for (int i = 0; i < data["Conditions"].Count; i++) {
                    conditions.Add(CreateFromJson(data["Conditions"][i], locationResolver));
                }
            }
        }

        public override JsonData SaveToJson() {
            var data = base.SaveToJson();
            // An empty list writes no key; LoadFromJson reads a missing key as empty, so the round
            // trip is preserved.
            if (conditions.Count > 0) {
                data["Conditions"] = new JsonData(JsonType.Array);
                foreach (var condition in conditions) {
                    data["Conditions"].Add(condition.SaveToJson());
                }
            }
            return data;
        }

    }
}
