/*
 * Defines a queueable reaction that picks up an entity in a given pick-up mode, optionally without
 * feedback. The entity is rebuilt from its string form through the location resolver. The mode is
 * parsed from its enum name, with "Generic" as the fallback, and Silent falls back to false. Save
 * writes all three fields explicitly.
 */
using CustomCollections;
using HOGFramework.model.entity;
using HOGFramework.systems;
using LitJson;
using UnityEngine;

namespace HOGFramework.model.scenario.reaction {
    public class PickUp : Queueable {

        public Entity Entity;
        public PickUpMode PickUpMode;
        public bool Silent;

        public PickUp() {
        }

        public PickUp(Entity entity, PickUpMode pickUpMode) {
            Entity = entity;
            PickUpMode = pickUpMode;
            // Silent is set to false here, matching the fallback that LoadFromJson uses.
            Silent = false;
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);

            Entity = Entity.FromString(data["Entity"].ToString(), locationResolver);
            // The fallback is a string that goes through StringToEnum, so PickUpMode must keep a
            // member named Generic for entries that leave out the key.
            PickUpMode = Utils.StringToEnum<PickUpMode>(data.AsString("PickUpMode", "Generic"));
            Silent = data.AsBool("Silent", false);
        }

        public override JsonData SaveToJson() {
            JsonData data = base.SaveToJson();
            data["Entity"] = Entity.ToString();
            data["PickUpMode"] = PickUpMode.ToString();
            data["Silent"] = Silent;
            return data;
        }
    }
}
