/*
 * A location state that blocks mouse input while one entity plays an animation. Setup swaps the
 * entity's graphics to the animation and fetches the resulting FlatAnimation, Update ends the
 * state once it stops playing, and Teardown unblocks input.
 */
using HOGFramework.model;
using FlatFramework;

public class ButtonAnimationState : LocationState
{
    Entity Entity;
    string Animation;
    FlatAnimation FlatAni;

    public ButtonAnimationState(HOGFramework.model.Location location) : base(location)
    {
    }
    
    public ButtonAnimationState(HOGFramework.model.Location location, Entity Entity, string animation) : base(location)
    {
        this.Entity = Entity;
        this.Animation = animation;
    }

    public override void Setup()
    {
        base.Setup();
        GameController.Instance.BlockMouseInput = true ;
        Entity.LocationAppearence.GraphicsURL = Animation;
        // Must run after GraphicsURL is set so the view controller returns the new animation. The
        // graphics must be a FlatAnimation, since "as" gives null otherwise and Update reads it.
        FlatAni = GameController.Instance.GetLocationVC(Location).GetEntityVC(Entity).LocationAppearenceVC.Graphics as FlatAnimation;
    }

    public override void Teardown()
    {
        base.Teardown();
        GameController.Instance.BlockMouseInput = false ;
    }
        

    public override void Update()
    {
        base.Update();
        if (!FlatAni.IsPlaying)
        {
            Status = HOGFramework.StateStatus.NeedTeardown;
        }
    }

    public override void Rewind()
    {
        base.Rewind();
        // Rewinding ends the state at once.
        Status = HOGFramework.StateStatus.NeedTeardown;
    }
}
