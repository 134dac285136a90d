/*
 * Passes only when the player's journal contains every listed entry; an empty list passes.
 */
using CustomCollections;
using LitJson;

namespace HOGFramework.model.scenario.condition {
    public class HaveJournalEntry : ScenarioCondition {

        public string[] entries;

        public HaveJournalEntry() {
        }

        public HaveJournalEntry(string[] entries) {
            this.entries = entries;
        }

        public override bool Check() {
            var result = true;

            for (int i = 0; i < entries.Length; i++) {
                // The loop does not stop early; every entry is looked up even after one is
                // missing.
                result &= Player.currentPlayer.JournalEntries.Contains(entries[i]);
            }

            return result;
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);

            // "Entry" may be one string or an array; a single string becomes a one-element array.
            if (data["Entry"].IsArray) {
                JsonData entryJsons = data["Entry"];
                entries = new string[entryJsons.Count];
                for (int i = 0; i < entryJsons.Count; i++) {
                    entries[i] = entryJsons[i].ToString();
                }
            } else {
                entries = new string[] { data["Entry"].ToString() };
            }
        }

        public override JsonData SaveToJson() {
            var result = base.SaveToJson();

            // One entry is written back as a plain string, matching the single-string form that
            // LoadFromJson accepts.
            if (entries.Length == 1) {
                result["Entry"] = entries[0];
            } else {
                JsonData entryJsons = new JsonData(JsonType.Array);
                for (int i = 0; i < entries.Length; i++) {
                    entryJsons.Add(entries[i]);
                }
                result["Entry"] = entryJsons;
            }

            return result;
        }

    }
}
