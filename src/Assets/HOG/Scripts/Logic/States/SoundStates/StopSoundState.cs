/*
 * Stops the dialogue sound that PlaySoundState registered under Id and ends right away. An unknown
 * or already stopped id does nothing.
 */
using HOGFramework;
using HOGFramework.model;
using LitJson;

public class StopSoundState : LocationState
{
    public string Id;

    public StopSoundState(Location location)
        : base(location)
    {

    }

    public StopSoundState(Location location, string id) : base(location)
    {
        Id = id;
    }

    public override void Setup()
    {
        base.Setup();

        PlaySoundState.StopSound(Id);
        Status = StateStatus.NeedTeardown;
    }

    public override void LoadFromJson(JsonData data)
    {
        base.LoadFromJson(data);
        Id = data["Id"].ToString();
    }

    public override JsonData SaveToJson()
    {
        JsonData json = base.SaveToJson();
        json["Id"] = Id;
        return json;
    }
}
