/*
 * Queueable reaction carrying one AllowClosing flag, with JSON round-tripping and equality.
 */
using LitJson;

namespace HOGFramework.model.scenario.reaction {
    public class AllowCloseUpClosing : Queueable {

        public bool AllowClosing;

        public AllowCloseUpClosing() {
        }

        public override void LoadFromJson(JsonData data, CustomCollections.IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            // A missing key defaults to true, so the bare reaction allows closing.
            AllowClosing = data.AsBool("AllowClosing", true);
        }

        public override JsonData SaveToJson() {
            var result = base.SaveToJson();
            result["AllowClosing"] = AllowClosing;
            return result;
        }

        public override bool Equals(object obj) {
            var reaction = obj as AllowCloseUpClosing;

            // The exact type test makes a subclass instance unequal to this class even when the
            // flags match.
            return reaction != null ?
                    this.GetType() == obj.GetType() && this.AllowClosing == reaction.AllowClosing
                    : base.Equals(obj);
        }

    }
}
