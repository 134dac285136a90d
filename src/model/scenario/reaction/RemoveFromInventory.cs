/*
 * Defines a reaction that takes one entity out of the inventory. The entity is saved as its string
 * form and rebuilt on load with Entity.FromString and the location resolver. Equals compares only
 * that entity and defers to the base for other types.
 */
using CustomCollections;
using HOGFramework.systems;
using LitJson;

namespace HOGFramework.model.scenario.reaction
{
    public class RemoveFromInventory : ScenarioReaction
    {
        public Entity Entity;

        public RemoveFromInventory()
        {
        }

        public RemoveFromInventory(Entity entity)
        {
            Entity = entity;
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver)
        {
            base.LoadFromJson(data, locationResolver);

            // Any location named in the entity string has to be in locationResolver by the time
            // this load runs.
            Entity = Entity.FromString(data["Entity"].ToString(), locationResolver);
        }

        public override JsonData SaveToJson()
        {
            var data = base.SaveToJson();
            data["Entity"] = Entity.ToString();
            return data;
        }

        public override bool Equals(object obj)
        {
            var other = obj as RemoveFromInventory;
            if (other == null) return base.Equals(obj);

            return Entity == other.Entity;
        }
    }
}
