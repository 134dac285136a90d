/*
 * Defines a queueable reaction that completes the objective with a given string ID. Besides the
 * Enqueue flag handled by Queueable, the ID is its only data, and it is stored under the key "ID".
 */
using CustomCollections;
using HOGFramework.systems;
using LitJson;
using UnityEngine;

namespace HOGFramework.model.scenario.reaction {
    public class CompleteObjective : Queueable {

        public string ID;

        public CompleteObjective() {
        }

        public CompleteObjective(string id) {
            ID = id;
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);

            // The ID is read with the indexer and no existence check, so every CompleteObjective
            // entry is expected to carry one.
            ID = data["ID"].ToString();
        }

        public override JsonData SaveToJson() {
            JsonData data = base.SaveToJson();
            data["ID"] = ID;
            return data;
        }
    }
}
