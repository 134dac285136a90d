/*
 * Defines a scenario reaction that makes one character entity disappear. The reaction holds only
 * that entity. It is read from JSON by resolving the entity's string form through the location
 * resolver, and written back with the entity's ToString, so both methods share the
 * "CharacterEntity" key.
 */
using CustomCollections;
using HOGFramework.systems;
using LitJson;

namespace HOGFramework.model.scenario.reaction
{
    public class CharacterDisappear : ScenarioReaction
    {
        public Entity CharacterEntity;

        public CharacterDisappear()
        {
        }

        public CharacterDisappear(Entity characterEntity)
        {
            CharacterEntity = characterEntity;
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver)
        {
            base.LoadFromJson(data, locationResolver);

            // The base fields are read first, and then the entity is rebuilt; the locations it
            // names must be present in locationResolver.
            CharacterEntity = Entity.FromString(data["CharacterEntity"].ToString(), locationResolver);
        }

        public override JsonData SaveToJson()
        {
            var data = base.SaveToJson();
            data["CharacterEntity"] = CharacterEntity.ToString();
            return data;
        }

        public override bool Equals(object obj)
        {
            var other = obj as CharacterDisappear;
            // A non-CharacterDisappear argument defers to the base comparison; two
            // CharacterDisappear objects match only on their entity.
            if (other == null) return base.Equals(obj);

            return CharacterEntity == other.CharacterEntity;
        }
    }
}
