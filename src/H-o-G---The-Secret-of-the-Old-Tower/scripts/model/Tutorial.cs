using CustomCollections;
using HOGFramework.model.tutorial;
using LitJson;

namespace HOGFramework.model {
    /// <summary>
    /// The tutorial: a sequence of actions the player is led through, one at a time, while it is active.
    /// JSON (resource "Game/Tutorial" and the saved "Tutorial"): {"Active"?: bool (true), "Items": [TutorialItem]}.
    /// </summary>
    public class Tutorial {

        private List<TutorialItem> items = new List<TutorialItem>();

        public Tutorial() {
        }

        public bool Active { get; set; }

        /// <summary>
        /// The first item not yet closed, or null when all are.
        /// </summary>
        public TutorialItem GetNextItem() {
            foreach (var item in items) {
                if (!item.Closed) {
                    return item;
                }
            }
            return null;
        }

        public void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            Active = data.AsBool("Active", true);
            items.Clear();
            if (data.Exists("Items")) {
                for (int i = 0; i < data["Items"].Count; i++) {
                    var item = new TutorialItem();
                    item.LoadFromJson(data["Items"][i], locationResolver);
                    items.Add(item);
                }
            }
        }

        public JsonData SaveToJson() {
            var data = new JsonData(JsonType.Object);
            data["Active"] = Active;
            data["Items"] = new JsonData(JsonType.Array);
            foreach (var item in items) {
                data["Items"].Add(item.SaveToJson());
            }
            return data;
        }

    }
}
