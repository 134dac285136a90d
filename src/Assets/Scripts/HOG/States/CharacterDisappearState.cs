/*
 * The constructor that takes an entity fixes the type to Disappear: a one-second fade-out that
 * ends with the appearance disabled.
 */
using HOGFramework.model;
using HOGFramework.model.scenario.reaction;


public class CharacterDisappearState: CharacterAnimationState
{
    public CharacterDisappearState(Location location)
        : base(location)
    {
    }

    public CharacterDisappearState(Location location, Entity characterEntity)
        : base(location, characterEntity, CharacterAnimationType.Disappear)
    {
    }
}
