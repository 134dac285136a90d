/*
 * A location state that, on setup, points one entity's graphics at a given resource and marks
 * itself for teardown straight away, so it does no work in later updates.
 */
using HOGFramework.model;
using FlatFramework;


public class ButtonGfxState : LocationState
{
    Entity Entity;
    string Gfx;

    public ButtonGfxState(HOGFramework.model.Location location) : base(location)
    {
    }
    
    public ButtonGfxState(HOGFramework.model.Location location, Entity Entity, string Gfx) : base(location)
    {
        this.Entity = Entity;
        this.Gfx = Gfx;
    }

    public override void Setup()
    {
        base.Setup();
        Entity.LocationAppearence.GraphicsURL = Gfx;
        Status = HOGFramework.StateStatus.NeedTeardown;
    }
}
