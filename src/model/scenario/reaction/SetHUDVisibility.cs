/*
 * Defines a reaction that shows or hides the HUD. Its single boolean is required on load, written
 * under the same key, and is the only thing Equals compares between two such reactions.
 */
using System;
using CustomCollections;
using HOGFramework.systems;
using LitJson;
using UnityEngine;

namespace HOGFramework.model.scenario.reaction {
    public class SetHUDVisibility : ScenarioReaction {

        public bool Visible;

        public SetHUDVisibility() {
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            // "Visible" is read with the indexer and AsBool, so it has no fallback and must be
            // present.
            Visible = data["Visible"].AsBool();
        }

        public override JsonData SaveToJson() {
            JsonData data = base.SaveToJson();
            data["Visible"] = Visible;
            return data;
        }

        public override bool Equals(object obj) {
            var other = obj as SetHUDVisibility;
            if (other == null) return base.Equals(obj);

            return Visible == other.Visible;
        }
    }
}
