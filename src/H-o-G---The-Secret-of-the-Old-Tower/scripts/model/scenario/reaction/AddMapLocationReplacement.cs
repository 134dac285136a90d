/*
 * Reaction data holding two IDs and a MarkAsVisited flag. It supports JSON round-tripping and
 * value equality.
 */
using CustomCollections;
using LitJson;

namespace HOGFramework.model.scenario.reaction {
    public class AddMapLocationReplacement : ScenarioReaction {

        public string ID;
        public string NewID;
        public bool MarkAsVisited;

        public AddMapLocationReplacement() {
        }

        public AddMapLocationReplacement(string id, string newId, bool markAsVisited) {
            ID = id;
            NewID = newId;
            MarkAsVisited = markAsVisited;
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            // ID and NewID are kept as raw strings and not resolved through locationResolver, so
            // an unknown ID is not detected at load.
            ID = data["ID"].ToString();
            NewID = data["NewID"].ToString();
            // MarkAsVisited defaults to false when absent; SaveToJson always writes it.
            MarkAsVisited = data.AsBool("MarkAsVisited", false);
        }

        public override JsonData SaveToJson() {
            var result = base.SaveToJson();
            result["ID"] = ID;
            result["NewID"] = NewID;
            result["MarkAsVisited"] = MarkAsVisited;
            return result;
        }

        public override bool Equals(object obj) {
            var reaction = obj as AddMapLocationReplacement;
            // Equal only when all three fields match; other types fall back to base.Equals.
            return reaction != null ?
                    this.ID == reaction.ID
                    && this.NewID == reaction.NewID
                    && this.MarkAsVisited == reaction.MarkAsVisited
                    : base.Equals(obj);
        }

    }
}
