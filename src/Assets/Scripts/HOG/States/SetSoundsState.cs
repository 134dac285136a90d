/*
 * Sets the location's looped sound-effect URL and music URL, then asks the game controller, when
 * one exists, to restart the location's music and ambient sound. It finishes inside Setup.
 */
using LitJson;
using HOGFramework.model;
using HOGFramework;


public class SetSoundsState: LocationState
{
    string sfxURL;
    string musicURL;

    public SetSoundsState(Location location)
        : base(location)
    {
    }

    public SetSoundsState(Location location, string sfxURL, string musicURL)
        : base(location)
    {
        this.sfxURL = sfxURL;
        this.musicURL = musicURL;
    }

    public override void Setup()
    {
        base.Setup();
        Status = StateStatus.NeedTeardown;
        Location.LoopedSfxURL = sfxURL;
        Location.MusicURL = musicURL;
        // The URLs are stored on the Location even when no GameController instance exists.
        if (GameController.Instance != null)
            GameController.Instance.StartCurrentLocationMusicAndAmbient();
    }

    public override void LoadFromJson(JsonData data)
    {
        base.LoadFromJson(data);
        // Missing keys become empty strings, and Setup assigns both fields, so an absent key still
        // overwrites the location's current URL.
        sfxURL = data.Exists("SfxURL") ? data["SfxURL"].ToString() : string.Empty;
        musicURL = data.Exists("MusicURL") ? data["MusicURL"].ToString() : string.Empty;
    }

    public override JsonData SaveToJson()
    {
        var jsonData = base.SaveToJson();
        jsonData["SfxURL"] = sfxURL;
        jsonData["MusicURL"] = musicURL;
        return jsonData;
    }
}
