using CustomCollections;
using LitJson;

namespace HOGFramework.model.scenario {
    /// <summary>
    /// When a scenario item applies. Its fail reactions are given when the item's action is done but the condition does not hold.
    /// </summary>
    public abstract class ScenarioCondition {

        private List<ScenarioReaction> failReactions = new List<ScenarioReaction>();

        public static ScenarioCondition CreateFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            var condition = ScenarioFactory.Create<ScenarioCondition>(data, "condition");
            condition.LoadFromJson(data, locationResolver);
            return condition;
        }

        public virtual IImmutableList<ScenarioReaction> FailReactions {
            get { return failReactions; }
        }

        public abstract bool Check();

        /// <summary>
        /// Whether the condition can be made to hold by the player now (e.g. the item needed is in the inventory).
        /// </summary>
        public virtual bool FeasibleCheck() {
            return Check();
        }

        public virtual void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            failReactions.Clear();
            if (data.Exists("FailReactions")) {
                for (int i = 0; i < data["FailReactions"].Count; i++) {
                    failReactions.Add(ScenarioReaction.CreateFromJson(data["FailReactions"][i], locationResolver));
                }
            }
        }

        public virtual JsonData SaveToJson() {
            var data = new JsonData(JsonType.Object);
            data["Type"] = GetType().Name;
            if (failReactions.Count > 0) {
                data["FailReactions"] = new JsonData(JsonType.Array);
                foreach (var reaction in failReactions) {
                    data["FailReactions"].Add(reaction.SaveToJson());
                }
            }
            return data;
        }

    }
}
