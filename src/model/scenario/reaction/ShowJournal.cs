/*
 * Defines a reaction that opens the journal, optionally at a named entry. A missing "OpenAtEntry"
 * loads as an empty string, and save always writes the key.
 */
using CustomCollections;
using HOGFramework.systems;
using LitJson;
using UnityEngine;

namespace HOGFramework.model.scenario.reaction {
    public class ShowJournal : ScenarioReaction {

        public string OpenAtEntry;

        public ShowJournal() {
        }

        public ShowJournal(string openAtEntry) {
            OpenAtEntry = openAtEntry;
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            // An empty string stands for "no entry given"; after a round trip that empty value is
            // stored as a key that is present but empty.
            OpenAtEntry = (data.Exists("OpenAtEntry") ? data["OpenAtEntry"].ToString() : string.Empty);
        }

        public override JsonData SaveToJson() {
            JsonData data = base.SaveToJson();
            data["OpenAtEntry"] = OpenAtEntry;
            return data;
        }
    }
}
