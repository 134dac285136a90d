/// <summary>
/// On the first visit only, sets the chapter to 1 and queues the intro cutscene, followed by a call
/// to SwitchToNextLocation. That call gives the player the cylinder and travels to CaravanCamp.
/// Later visits run only the base activation.
/// </summary>
public class CaravanCampIntro : LocationScript {

    public CaravanCampIntro(HOGFramework.model.Location location) : base(location) {
    }

    /// <summary>
    /// Takes the cylinder entity from the cave popup location. It adds it to the inventory, raises
    /// its pickup count and extracts it from that location, so it no longer appears there.
    /// </summary>
    void GetCylinder() {
        var cylinder = HOGFramework.model.Player.currentPlayer.
                Locations["CaveInterior_SunkenChestPopup"].Entities["Obj_cylinder"];

        HOGFramework.model.Player.currentPlayer.Inventory.Add(cylinder);
        cylinder.PickupCount += 1;
        HOGFramework.model.Player.currentPlayer.Locations
                ["CaveInterior_SunkenChestPopup"].ExtractEntity(cylinder);
    }

    public void SwitchToNextLocation() {
        GetCylinder();
        HOGFramework.model.Player.currentPlayer.GoToLocation("CaravanCamp");
    }

    public override void Activate() {
        if (!Location.IsVisited) {
            HOGFramework.model.Player.currentPlayer.CurrentChapter = 1;

            MainChannel.AddCutscene("Game/Intro/intro2_?.ogv",
                    "Game/Intro/intro_narration2.ogv", string.Empty, false);

            MainChannel.AddMethodCall("SwitchToNextLocation", new object[0]);
        }
        base.Activate();
    }
}
