/*
 * Defines a reaction that marks one entity to be disabled on exit. The entity is kept as its
 * string form in JSON and rebuilt with Entity.FromString and the location resolver on load. Two
 * such reactions compare equal when their entities compare equal under ==.
 */
using System;
using CustomCollections;
using HOGFramework.systems;
using LitJson;
using UnityEngine;

namespace HOGFramework.model.scenario.reaction {
    public class DisableEntityOnExit : ScenarioReaction {
        public Entity Entity;

        public DisableEntityOnExit() {
        }

        public DisableEntityOnExit(Entity entity) {
            Entity = entity;
        }

        public override void LoadFromJson(JsonData data,
            IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);

            // The base fields load first. The entity string must then name a location that
            // locationResolver can supply.
            Entity = Entity.FromString(data["Entity"].ToString(), locationResolver);
        }

        public override JsonData SaveToJson() {
            JsonData data = base.SaveToJson();
            data["Entity"] = Entity.ToString();
            return data;
        }

        public override bool Equals(object obj) {
            var other = obj as DisableEntityOnExit;
            if (other == null) return base.Equals(obj);

            return Entity == other.Entity;
        }
    }
}
