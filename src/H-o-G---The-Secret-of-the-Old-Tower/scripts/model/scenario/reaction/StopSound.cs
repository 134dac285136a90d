/*
 * Carries the ID of the sound to stop and round-trips it as the "ID" string, on top of the
 * queueing data that the base class reads and writes.
 */
using CustomCollections;
using LitJson;

namespace HOGFramework.model.scenario.reaction {
    /// <summary>
    /// Stops the sound started by PlaySound with the same ID.
    /// </summary>
    public class StopSound : Queueable {

        public string ID;

        public StopSound() {
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            // The base loads first, so its fields are set before the ID is read; there is no
            // default for the ID.
            ID = data["ID"].ToString();
        }

        public override JsonData SaveToJson() {
            var data = base.SaveToJson();
            data["ID"] = ID;
            return data;
        }

    }
}
