/*
 * Plays dialogue sounds by id through a static table shared by every instance and by
 * StopSoundState. Setup starts the sound and finishes at once, so the sound outlives the state.
 * StopSoundState later stops it by the same id.
 */
using HOGFramework;
using HOGFramework.Constants;
using HOGFramework.model;
using LitJson;
using System.Collections.Generic;

public class PlaySoundState : LocationState
{
    public string Url;
    public string Id;

    public PlaySoundState(Location location)
        : base(location)
    {

    }

    public PlaySoundState(Location location, string id, string url) : base(location)
    {
        Url = url;
        Id = id;
    }

    /// <summary>
    /// Shared for the whole process and keyed by caller-chosen id. An entry stays after its sound
    /// ends until StopSound removes it or PlaySound replaces it.
    /// </summary>
    public static Dictionary<string, AudioManager.AudioEntry> sounds = new Dictionary<string, AudioManager.AudioEntry>();
    public static void PlaySound(string id, string url)
    {
        // A repeat request for an id that is still playing is ignored. A finished entry is
        // overwritten with a new playback.
        if (sounds.ContainsKey(id) && sounds[id].AudioSource.isPlaying)
            return;

        sounds[id] = AudioManager.Instance.PlayDialogue(url, Sound.Volume.Full, Sound.Pan.Center);
    }

    public static void StopSound(string id)
    {
        if (sounds.ContainsKey(id))
        {
            sounds[id].AudioSource.Stop();
            sounds.Remove(id);
        }
    }

    public override void Setup()
    {
        base.Setup();

        PlaySound(Id, Url);
        Status = StateStatus.NeedTeardown;
    }

    public override void LoadFromJson(JsonData data)
    {
        base.LoadFromJson(data);
        Id = data["Id"].ToString();
        Url = data["Url"].ToString();
    }

    public override JsonData SaveToJson()
    {
        JsonData json = base.SaveToJson();
        json["Url"] = Url;
        json["Id"] = Id;
        return json;
    }
}
