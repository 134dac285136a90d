/*
 * Shows a line of player speech as an on-screen text hint and keeps the state running until that
 * hint is no longer visible. Speech is the only field it adds to the base save data.
 */
using HOGFramework;
using HOGFramework.model;
using LitJson;

public class PlayerSpeechState : LocationState
{
    public string Speech;

    public PlayerSpeechState(Location location) : base(location)
    {

    }

    public PlayerSpeechState(Location location, string speech) : base(location)
    {
        Speech = speech;
    }

    public override void Setup()
    {
        base.Setup();

        GameController.Instance.ShowTextHint(Speech);
    }

    public override void Update()
    {
        base.Update();

        // Polled every update, so the state ends as soon as the hint is closed, whether dismissed
        // or timed out.
        if (!GameController.Instance.IsHintVisible())
            Status = StateStatus.NeedTeardown;
    }

    public override void LoadFromJson(JsonData data)
    {
        base.LoadFromJson(data);
        Speech = data["Speech"].ToString();
    }

    public override JsonData SaveToJson()
    {
        JsonData json = base.SaveToJson();
        json["Speech"] = Speech;
        return json;
    }
}
