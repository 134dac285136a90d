/// <summary>
/// Popup location script that adds nothing to the base LocationScript.
/// </summary>
public class BeachScene_RopeWithHandingBallPopup : LocationScript {
    public BeachScene_RopeWithHandingBallPopup(HOGFramework.model.Location location)
        : base(location) {
    }
}
