/// <summary>
/// On activation, queues a main-channel call that loads the "FinalScreen" scene, then runs the base
/// activation.
/// </summary>
public class CapriceCutscene : LocationScript {

    public CapriceCutscene(HOGFramework.model.Location location) : base(location) {
    }

    public void SwitchToNextLocation() {
        UnityEngine.Application.LoadLevel("FinalScreen");
    }

    public override void Activate() {
        MainChannel.AddMethodCall("SwitchToNextLocation", new object[0]);
        base.Activate();
    }
}
