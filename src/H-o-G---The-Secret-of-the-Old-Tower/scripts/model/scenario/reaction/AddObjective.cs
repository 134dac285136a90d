/*
 * Queueable reaction carrying an objective ID and its text.
 */
using LitJson;

namespace HOGFramework.model.scenario.reaction {
    public class AddObjective : Queueable {

        public string ID;
        public string Text;

        public AddObjective() {
        }

        public AddObjective(string id, string text) {
            ID = id;
            Text = text;
        }

        public override void LoadFromJson(JsonData data, CustomCollections.IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            ID = data["ID"].ToString();
            // Text is passed through Translator.MakeTranslatable on load, and SaveToJson writes
            // the processed value back.
            Text = Translator.MakeTranslatable(data["Text"].ToString());
        }

        public override JsonData SaveToJson() {
            var result = base.SaveToJson();
            result["ID"] = ID;
            result["Text"] = Text;
            return result;
        }

    }
}
