/*
 * Defines a scenario reaction that plays an animation of a chosen type on a character entity, and
 * moves it to and from JSON. LoadFromJson rebuilds the entity from its string form through the
 * location resolver and parses the animation name into CharacterAnimationType. SaveToJson writes
 * both values back as strings under the same keys, so a saved reaction loads back into the same
 * values.
 */
using CustomCollections;
using HOGFramework.systems;
using LitJson;

namespace HOGFramework.model.scenario.reaction
{
    public class CharacterAnimation : ScenarioReaction
    {
        public Entity CharacterEntity;
        public CharacterAnimationType AnimationType;

        public CharacterAnimation()
        {

        }

        public CharacterAnimation(Entity characterEntity, CharacterAnimationType animationType)
        {
            CharacterEntity = characterEntity;
            AnimationType = animationType;
        }

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver)
        {
            base.LoadFromJson(data, locationResolver);

            // The entity string is resolved against locationResolver, so any location it refers to
            // must already be in the resolver when loading runs.
            CharacterEntity = Entity.FromString(data["CharacterEntity"].ToString(), locationResolver);
            AnimationType = Utils.StringToEnum<CharacterAnimationType>(data["AnimationType"].ToString());
        }

        public override JsonData SaveToJson()
        {
            var data = base.SaveToJson();

            data["CharacterEntity"] = CharacterEntity.ToString();
            data["AnimationType"] = AnimationType.ToString();

            return data;
        }

        public override bool Equals(object obj)
        {
            var other = obj as CharacterAnimation;
            // An object that is not a CharacterAnimation, including null, is handed to the base
            // class's Equals instead of being rejected here.
            if (other == null) return base.Equals(obj);

            return CharacterEntity == other.CharacterEntity
                && AnimationType == other.AnimationType;
        }
    }
}
