/*
 * Holds a thought's text and whether it is spoken aloud. The text is loaded through the
 * translator, and the spoken flag defaults to false.
 */
using CustomCollections;
using LitJson;

namespace HOGFramework.model.scenario.reaction {
    /// <summary>
    /// The player's thought shown as a text hint (Speech: said aloud, in quotes).
    /// </summary>
    public class Think : Queueable {

        public string Thought;
        public bool Speech;

        public Think() {
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            // The stored text is whatever Translator returns, and SaveToJson writes that stored
            // value back unchanged.
            Thought = Translator.MakeTranslatable(data["Thought"].ToString());
            Speech = data.AsBool("Speech", false);
        }

        public override JsonData SaveToJson() {
            var data = base.SaveToJson();
            data["Thought"] = Thought;
            // Speech is written even when false, unlike ScenarioItem's Default flag.
            data["Speech"] = Speech;
            return data;
        }

    }
}
