/*
 * A one-shot state that sets the game controller's fade colour and then sends the current player
 * to the location with the stored ID. Both steps happen in Setup, after teardown has already been
 * requested.
 */
using UnityEngine;
using LitJson;
using HOGFramework.model;
using HOGFramework;


public class GoToLocationState: LocationState
{
    string locationID;
    Color fadeColor;

    public GoToLocationState(Location location)
        : base(location)
    {
    }

    public GoToLocationState(Location location, string locationID, Color fadeColor)
        : base(location)
    {
        this.locationID = locationID;
        this.fadeColor = fadeColor;
    }

    public override void Setup()
    {
        base.Setup();
        Status = StateStatus.NeedTeardown;
        GameController.Instance.FadeColor = fadeColor;
        Player.currentPlayer.GoToLocation(locationID);
    }

    public override void LoadFromJson(JsonData data)
    {
        base.LoadFromJson(data);
        locationID = data["GoToLocation"].ToString();
        // Only the exact string Black gives black; any other value, including a misspelling, gives
        // white. Saving writes White for any colour that is not black, so a custom colour passed
        // to the constructor is loaded back as white.
        fadeColor = data.AsString("FadeColor", "Black") == "Black" ? Color.black : Color.white;
    }

    public override JsonData SaveToJson()
    {
        var jsonData = base.SaveToJson();
        jsonData["GoToLocation"] = locationID;
        jsonData["FadeColor"] = fadeColor == Color.black ? "Black" : "White";
        return jsonData;
    }
}
