/*
 * A one-shot state: Setup marks the objective with this ID as completed for the current player and
 * asks for teardown at once. The ID is stored under the JSON key ID, and that key has no default.
 */
using LitJson;
using HOGFramework.model;
using HOGFramework;


public class CompleteObjectiveState: LocationState
{
    string objectiveID;

    public CompleteObjectiveState(Location location)
        : base(location)
    {
    }

    public CompleteObjectiveState(Location location, string objectiveID)
        : base(location)
    {
        this.objectiveID = objectiveID;
    }

    public override void Setup()
    {
        base.Setup();
        Player.currentPlayer.CompleteObjective(objectiveID);
        Status = StateStatus.NeedTeardown;
    }

    public override void LoadFromJson(JsonData data)
    {
        base.LoadFromJson(data);
        objectiveID = data["ID"].ToString();
    }

    public override JsonData SaveToJson()
    {
        var jsonData = base.SaveToJson();
        jsonData["ID"] = objectiveID;
        return jsonData;
    }
}
