/*
 * Reaction data holding a journal entry key and a Silent flag, with JSON round-tripping and value
 * equality.
 */
using LitJson;

namespace HOGFramework.model.scenario.reaction {
    public class AddJournalEntry : ScenarioReaction {

        public string Entry;
        public bool Silent;

        public AddJournalEntry() {
        }

        public AddJournalEntry(string entry, bool silent) {
            Entry = entry;
            Silent = silent;
        }

        public override void LoadFromJson(JsonData data, CustomCollections.IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            this.Entry = data["Entry"].ToString();
            // Silent is optional and defaults to false; Entry is always required.
            Silent = data.AsBool("Silent", false);
        }

        public override JsonData SaveToJson() {
            var result = base.SaveToJson();
            result["Entry"] = Entry.ToString();
            result["Silent"] = Silent;
            return result;
        }

        public override bool Equals(object obj) {
            var reaction = obj as AddJournalEntry;
            // Equal when both Entry and Silent match. Comparing with anything that is not an
            // AddJournalEntry falls back to base.Equals.
            return reaction != null ?
                    this.Entry == reaction.Entry
                    && this.Silent == reaction.Silent
                    : base.Equals(obj);
        }

    }
}
