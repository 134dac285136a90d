/*
 * Base for actions aimed at one entity. It stores the entity, and reads and writes it as a string
 * reference through Entity's own parser and formatter. It adds the entity to value equality, so
 * two actions match only when both the type and the entity agree. An action is feasible only while
 * its entity is present in its location and enabled.
 */
using CustomCollections;
using LitJson;

namespace HOGFramework.model.scenario.action {
    /// <summary>
    /// An action done on an entity; JSON: {"Type", "Entity": "Location.Entity"}.
    /// </summary>
    public abstract class EntityAction : ScenarioAction {

        public Entity Entity;

        protected EntityAction() {
        }

        protected EntityAction(Entity entity) {
            Entity = entity;
        }

        /// <summary>
        /// The entity is shown in its location and takes input.
        /// </summary>
        public override bool GetIsFeasible() {
            // The null test comes first, so the later checks never touch a missing entity.
            return Entity != null
                && Entity.Location.EntitiesInLocation.Contains(Entity)
                && Entity.LocationPerformanceEnabled;
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            Entity = HOGFramework.model.Entity.FromString(data["Entity"].ToString(), locationResolver);
        }

        public override JsonData SaveToJson() {
            var data = base.SaveToJson();
            data["Entity"] = Entity.ToString();
            return data;
        }

        public override bool Equals(object obj) {
            // base.Equals has already proved that obj has exactly this type, so the cast cannot
            // produce null.
            return base.Equals(obj) && (obj as EntityAction).Entity == Entity;
        }

        public override int GetHashCode() {
            // XOR with the type hash keeps equal actions hashing alike; a null entity contributes
            // 0.
            return base.GetHashCode() ^ (Entity != null ? Entity.GetHashCode() : 0);
        }

    }
}
