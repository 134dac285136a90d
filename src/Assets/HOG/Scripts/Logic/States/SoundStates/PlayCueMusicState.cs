/*
 * Starts cue music from Url at full volume and ends right away in the same Setup call. It does not
 * wait for the music, so the next state can run while it plays.
 */
using HOGFramework;
using HOGFramework.Constants;
using HOGFramework.model;
using LitJson;

public class PlayCueMusicState : LocationState
{
    public string Url;

    public PlayCueMusicState(Location location)
        : base(location)
    {

    }

    public PlayCueMusicState(Location location, string url) : base(location)
    {
        Url = url;
    }

    public override void Setup()
    {
        base.Setup();

        AudioManager.Instance.PlayCueMusic(Url, Sound.Volume.Full);
        Status = StateStatus.NeedTeardown;
    }

    public override void LoadFromJson(JsonData data)
    {
        base.LoadFromJson(data);
        Url = data["Url"].ToString();
    }

    public override JsonData SaveToJson()
    {
        JsonData json = base.SaveToJson();
        json["Url"] = Url;
        return json;
    }
}
