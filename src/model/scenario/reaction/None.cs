/*
 * Defines a reaction that does nothing when applied and carries one flag, ConsiderByHint. The flag
 * is read through AsBool and written under the same key.
 */
using CustomCollections;
using LitJson;

namespace HOGFramework.model.scenario.reaction
{
    public class None : ScenarioReaction
    {
        /// <summary>
        /// This is the only data the reaction adds to what the base class stores.
        /// </summary>
        public bool ConsiderByHint;

        public None() { }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver)
        {
            base.LoadFromJson(data, locationResolver);
            ConsiderByHint = data.AsBool("ConsiderByHint");
        }

        public override JsonData SaveToJson()
        {
            var data = base.SaveToJson();
            data["ConsiderByHint"] = ConsiderByHint;
            return data;
        }

    }
}
