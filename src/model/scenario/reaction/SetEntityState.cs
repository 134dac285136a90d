/*
 * Defines a queueable reaction that can change an entity's appearance-enabled and
 * performance-enabled states, each independently. For each state, a Change flag records whether it
 * is set at all. On load the flag comes from whether the key exists, and on save the key is
 * written only when the flag is set, so a missing key stays missing after a round trip. For
 * example, JSON with only "AppearenceEnabled": false sets ChangeAppearenceEnabled true and
 * AppearenceEnabled false, leaves both performance fields false, and saves back with only that one
 * key.
 */
using CustomCollections;
using HOGFramework.systems;
using LitJson;
using UnityEngine;

namespace HOGFramework.model.scenario.reaction {
    public class SetEntityState : Queueable {

        public Entity Entity;
        /// <summary>
        /// When a Change flag is false, the matching value field has no effect on what is saved.
        /// </summary>
        public bool ChangeAppearenceEnabled;
        public bool ChangePerformanceEnabled;
        public bool AppearenceEnabled;
        public bool PerformanceEnabled;

        public SetEntityState() {
        }

        public SetEntityState(Entity entity, bool changeAppearenceEnabled, bool changePerformanceEnabled,
            bool appearenceEnabledValue, bool performanceEnabledValue) {
            Entity = entity;
            ChangeAppearenceEnabled = changeAppearenceEnabled;
            ChangePerformanceEnabled = changePerformanceEnabled;
            AppearenceEnabled = appearenceEnabledValue;
            PerformanceEnabled = performanceEnabledValue;
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            Entity = Entity.FromString(data["Entity"].ToString(), locationResolver);

            // Key presence, not value, decides the flag, so "AppearenceEnabled": false still
            // counts as a change to false.
            ChangeAppearenceEnabled = data.Exists("AppearenceEnabled");
            if (ChangeAppearenceEnabled)
                AppearenceEnabled = data["AppearenceEnabled"].AsBool();

            ChangePerformanceEnabled = data.Exists("PerformanceEnabled");
            if (ChangePerformanceEnabled)
                PerformanceEnabled = data["PerformanceEnabled"].AsBool();
        }

        public override JsonData SaveToJson() {
            JsonData data = base.SaveToJson();
            data["Entity"] = Entity.ToString();
            // Writing the key only when the flag is set is what lets LoadFromJson tell "leave
            // unchanged" apart from "set to false".
            if (ChangeAppearenceEnabled)
                data["AppearenceEnabled"] = new JsonData(AppearenceEnabled);
            if (ChangePerformanceEnabled)
                data["PerformanceEnabled"] = new JsonData(PerformanceEnabled);
            return data;
        }
    }
}
