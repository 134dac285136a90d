/*
 * Gives reactions an Enqueue flag and adds it to JSON on top of ScenarioReaction. Each queueable
 * reaction calls this load and save first through base, so the flag is handled before the subclass
 * keys.
 */
using CustomCollections;
using HOGFramework.systems;
using LitJson;
using UnityEngine;

namespace HOGFramework.model.scenario.reaction {
    public class Queueable : ScenarioReaction {
        public bool Enqueue;

        public Queueable() {
            
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            // The flag is read through AsBool, so reactions whose JSON leaves out "Enqueue" still
            // load.
            Enqueue = data.AsBool("Enqueue");
        }

        public override JsonData SaveToJson() {
            JsonData data = base.SaveToJson();
            data["Enqueue"] = Enqueue;
            return data;
        }
    }
}
