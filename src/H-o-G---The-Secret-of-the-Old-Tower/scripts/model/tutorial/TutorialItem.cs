using CustomCollections;
using HOGFramework.model.scenario;
using LitJson;

namespace HOGFramework.model.tutorial {
    /// <summary>
    /// One step of the tutorial: the action the player must do next, allowed only while ActionCondition holds.
    /// JSON: {"Action": Action, "ActionCondition"?: Condition, "Closed"?: bool}.
    /// </summary>
    public class TutorialItem {

        public TutorialItem() {
        }

        public ScenarioAction Action { get; private set; }

        public ScenarioCondition ActionCondition { get; private set; }

        public bool Closed { get; set; }

        public void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            Action = ScenarioAction.CreateFromJson(data["Action"], locationResolver);
            ActionCondition = data.Exists("ActionCondition") ? ScenarioCondition.CreateFromJson(data["ActionCondition"], locationResolver) : null;
            Closed = data.AsBool("Closed", false);
        }

        public JsonData SaveToJson() {
            var data = new JsonData(JsonType.Object);
            data["Action"] = Action.SaveToJson();
            if (ActionCondition != null) {
                data["ActionCondition"] = ActionCondition.SaveToJson();
            }
            data["Closed"] = Closed;
            return data;
        }

    }
}
