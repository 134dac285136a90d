/*
 * Check passes when the player's cursor holds Entity. FeasibleCheck asks only whether Entity is in
 * the inventory, and treats a null Entity as always feasible.
 */
using LitJson;

namespace HOGFramework.model.scenario.condition {
    public class Cursor : ScenarioCondition {

        public Entity Entity;

        public Cursor() {
        }

        public Cursor(Entity entity) {
            Entity = entity;
        }

        public override bool Check() {
            return Player.currentPlayer.Cursor == Entity;
        }

        public override bool FeasibleCheck() {
            // The inventory test lets the item count as feasible before the player has selected
            // the entity as the cursor.
            return (Entity == null) || (Player.currentPlayer.Inventory.Entities.Contains(Entity));
        }

        public override void LoadFromJson(JsonData data, CustomCollections.IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            // Entity is read with Entity.FromString and written with ToString, so the two formats
            // must stay compatible.
            Entity = data.Exists("Entity") ? HOGFramework.model.Entity.FromString(data["Entity"].ToString(), locationResolver) : null;
        }

        public override JsonData SaveToJson() {
            var result = base.SaveToJson();
            if (Entity != null) {
                result["Entity"] = Entity.ToString();
            }
            return result;
        }

    }
}
