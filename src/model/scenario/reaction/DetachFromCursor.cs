/*
 * Defines a reaction that detaches whatever is held on the cursor, with a flag that says whether
 * it goes back to the inventory. The flag is read through AsBool and written as a JSON boolean
 * under the key "ReturnToInventory".
 */
using CustomCollections;
using HOGFramework.systems;
using LitJson;

namespace HOGFramework.model.scenario.reaction
{
    public class DetachFromCursor : ScenarioReaction
    {
        public bool ReturnToInventory;

        public DetachFromCursor()
        {
        }

        public DetachFromCursor(bool returnToInventory)
        {
            ReturnToInventory = returnToInventory;
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver)
        {
            base.LoadFromJson(data, locationResolver);
            // AsBool is used here instead of the indexer that required keys use, so the flag is
            // read through the helper's own handling of the key.
            ReturnToInventory = data.AsBool("ReturnToInventory");
        }

        public override JsonData SaveToJson()
        {
            var data = base.SaveToJson();
            data["ReturnToInventory"] = ReturnToInventory;
            return data;
        }

        public override bool Equals(object obj)
        {
            var other = obj as DetachFromCursor;
            if (other == null) return base.Equals(obj);
            // Two DetachFromCursor objects are equal exactly when their ReturnToInventory flags
            // match.
            return ReturnToInventory == other.ReturnToInventory;
        }
    }
}
