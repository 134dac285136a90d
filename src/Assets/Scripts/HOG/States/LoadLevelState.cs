/*
 * A one-shot state that marks itself for teardown and then loads the Unity scene with the stored
 * name through Application.LoadLevel. The name is stored under the JSON key Name.
 */
using UnityEngine;
using LitJson;
using HOGFramework.model;
using HOGFramework;


public class LoadLevelState: LocationState
{
    string levelName;

    public LoadLevelState(Location location)
        : base(location)
    {
    }

    public LoadLevelState(Location location, string levelName)
        : base(location)
    {
        this.levelName = levelName;
    }

    public override void Setup()
    {
        base.Setup();
        Status = StateStatus.NeedTeardown;
        Application.LoadLevel(levelName);
    }

    public override void LoadFromJson(JsonData data)
    {
        base.LoadFromJson(data);
        levelName = data["Name"].ToString();
    }

    public override JsonData SaveToJson()
    {
        var jsonData = base.SaveToJson();
        jsonData["Name"] = levelName;
        return jsonData;
    }
}
