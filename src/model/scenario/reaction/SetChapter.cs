/*
 * Defines a reaction that sets the current chapter number. The number is stored as a JSON integer
 * and read back with AsInt32 from a key that must be present.
 */
using CustomCollections;
using LitJson;

namespace HOGFramework.model.scenario.reaction {
    public class SetChapter : ScenarioReaction {
        public int ChapterNumber;

        public SetChapter() {
        }

        public SetChapter(int chapterNumber) {
            ChapterNumber = chapterNumber;
        }

        public override void LoadFromJson(JsonData data, 
            IImmutableDictionary<string, Location> locationResolver) {
            
            base.LoadFromJson(data, locationResolver);
            // Unlike the AsBool and AsString helpers used elsewhere, this reads the indexer
            // directly, so "ChapterNumber" is required.
            ChapterNumber = data["ChapterNumber"].AsInt32();
        }

        public override JsonData SaveToJson() {
            JsonData data = base.SaveToJson();
            data["ChapterNumber"] = ChapterNumber;
            return data;
        }

    }
}
