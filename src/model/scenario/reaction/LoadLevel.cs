/*
 * Defines a queueable reaction that loads a level by name. The name is its only field besides
 * Enqueue, and it is read through AsString rather than the indexer.
 */
using LitJson;
using CustomCollections;

namespace HOGFramework.model.scenario.reaction
{
    public class LoadLevel : Queueable
    {
        public string Name;

        public LoadLevel()
        {
        }

        public LoadLevel(string name)
        {
            Name = name;
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver)
        {
            base.LoadFromJson(data, locationResolver);
            // Using AsString rather than data["Name"] leaves a missing key to that helper's
            // handling instead of a direct lookup.
            Name = data.AsString("Name");
        }

        public override JsonData SaveToJson()
        {
            var data = base.SaveToJson();
            data["Name"] = Name;
            return data;
        }

    }
}
