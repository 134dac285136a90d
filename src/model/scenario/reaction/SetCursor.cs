/*
 * Defines a reaction that switches the cursor to a CursorType. The type is saved as its enum name
 * and parsed back with Utils.StringToEnum, so stored names must match the enum's members.
 */
using CustomCollections;
using HOGFramework.systems;
using LitJson;

namespace HOGFramework.model.scenario.reaction {
    public class SetCursor : ScenarioReaction {
        public CursorType CursorType;

        public SetCursor() {
        }

        public SetCursor(CursorType cursorType) {
            CursorType = cursorType;
        }

        public override void LoadFromJson(JsonData data, 
            IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);

            // The key is read with the indexer, so every SetCursor entry needs a "CursorType"
            // value.
            CursorType = Utils.StringToEnum<CursorType>(data["CursorType"].ToString());
        }

        public override JsonData SaveToJson() {
            JsonData data = base.SaveToJson();
            data["CursorType"] = CursorType.ToString();
            return data;
        }

    }
}
