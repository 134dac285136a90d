/*
 * Leaves the current close-up view and can move the player to another location with a colour fade.
 * Setup always clears the close-up. It navigates only when a target id is set. Save and load keep
 * the fade colour only as "Black" or "White".
 */
using HOGFramework;
using HOGFramework.model;
using LitJson;
using UnityEngine;

public class ExitCloseUpState : LocationState
{
    private string goToLocationID;
    private Color fadeColor;

    public ExitCloseUpState(Location location)
        : base(location)
    {

    }

    public ExitCloseUpState(Location location, Location goToLocation, Color fadeColor) : base(location)
    {
        // A null target leaves the id empty, so Setup only clears the close-up.
        goToLocationID = string.Empty;
        this.fadeColor = fadeColor;
        if (goToLocation != null)
        {
            goToLocationID = goToLocation.ID;
        }
    }

    public override void Setup()
    {
        base.Setup();

        Status = StateStatus.NeedTeardown;

        Player.currentPlayer.CurrentCloseUpLocation = null;
        if (!string.IsNullOrEmpty(goToLocationID))
        {
            // Set before GoToLocation so the fade it starts uses this colour.
            GameController.Instance.FadeColor = fadeColor;
            Player.currentPlayer.GoToLocation(goToLocationID);
        }
    }

    public override void LoadFromJson(JsonData data)
    {
        base.LoadFromJson(data);
        goToLocationID = data.AsString("GoToLocation", string.Empty);
        string fadeColorString = data.AsString("FadeColor", "Black");
        // Any value other than "Black" loads as white.
        fadeColor = fadeColorString == "Black" ? Color.black : Color.white;
    }

    public override JsonData SaveToJson()
    {
        JsonData json = base.SaveToJson();
        json["GoToLocation"] = goToLocationID;
        // Any colour other than black is saved as "White". For example, red reloads as
        // Color.white.
        json["FadeColor"] = fadeColor == Color.black ? "Black" : "White";
        return json;
    }
}
