/*
 * Each time this location is activated, after the base activation runs, it destroys six animation
 * bodies found by their file URLs through Utils.ControlledDestroy.
 */
using HOGFramework.model;
using FlatFramework;

public class LairInnerSanctum : LocationScript
{
	public LairInnerSanctum (HOGFramework.model.Location location) : base(location)
	{
	}

	public override void Activate ()
	{
		base.Activate ();
		Utils.ControlledDestroy(Body.GetByUrl("Game/LairInnerSanctum/PuzzleFire.ani"));
        Utils.ControlledDestroy(Body.GetByUrl("Game/LairInnerSanctum/green_smoke.ani"));
        Utils.ControlledDestroy(Body.GetByUrl("Particles/SteamWaterfallSlow.ani"));
        Utils.ControlledDestroy(Body.GetByUrl("Game/LairInnerSanctum/Green_aura.ani"));
        Utils.ControlledDestroy(Body.GetByUrl("Game/LairInnerSanctum/Bella_float.ani"));
        Utils.ControlledDestroy(Body.GetByUrl("Particles/Light_beams_x3.ani"));
	}
}
