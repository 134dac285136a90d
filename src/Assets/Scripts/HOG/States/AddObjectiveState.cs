/*
 * A one-shot state: Setup gives the current player a new objective with this ID and text, then
 * asks for teardown at once. Both JSON keys, ID and Text, are read with the plain indexer and have
 * no default, unlike the optional keys of other states.
 */
using LitJson;
using HOGFramework.model;
using HOGFramework;


public class AddObjectiveState: LocationState
{
    string objectiveID;
    string text;

    public AddObjectiveState(Location location)
        : base(location)
    {
    }

    public AddObjectiveState(Location location, string objectiveID, string text)
        : base(location)
    {
        this.objectiveID = objectiveID;
        this.text = text;
    }

    public override void Setup()
    {
        base.Setup();
        Player.currentPlayer.AddNewObjective(objectiveID, text);
        Status = StateStatus.NeedTeardown;
    }

    public override void LoadFromJson(JsonData data)
    {
        base.LoadFromJson(data);
        objectiveID = data["ID"].ToString();
        text = data["Text"].ToString();
    }

    public override JsonData SaveToJson()
    {
        var jsonData = base.SaveToJson();
        jsonData["ID"] = objectiveID;
        jsonData["Text"] = text;
        return jsonData;
    }
}
