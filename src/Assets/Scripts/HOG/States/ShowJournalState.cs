/*
 * Opens the journal at a given entry and stays running until the journal closes. Update polls
 * Journal.Instance and asks for teardown once it is null. Rewind ends a running state at once. A
 * running state saves as null, so an open journal is not persisted.
 */
using System;
using LitJson;
using HOGFramework.model;
using HOGFramework;


public class ShowJournalState: LocationState
{
    string openAtEntry;

    public ShowJournalState(Location location)
        : base(location)
    {
    }

    public ShowJournalState(Location location, String openAtEntry)
        : base(location)
    {
        this.openAtEntry = openAtEntry;
    }

    public override void Setup()
    {
        base.Setup();
        // The second argument is passed as an empty string; the entry to open is the third.
        Journal.Show(GameController.Instance.transform, string.Empty, openAtEntry);
    }

    public override void Update()
    {
        base.Update();
        // A null instance means the journal has been closed.
        if (Journal.Instance == null)
            Status = StateStatus.NeedTeardown;
    }

    public override void Rewind()
    {
        base.Rewind();
        if (Status == HOGFramework.StateStatus.Running)
            Status = HOGFramework.StateStatus.NeedTeardown;
    }

    public override void LoadFromJson(JsonData data)
    {
        base.LoadFromJson(data);
        // "OpenAtEntry" is a required key here, unlike the optional keys of other states.
        openAtEntry = data["OpenAtEntry"].ToString();
    }

    public override JsonData SaveToJson()
    {
        if (Status == HOGFramework.StateStatus.Running)
            return null;

        var jsonData = base.SaveToJson();
        jsonData["OpenAtEntry"] = openAtEntry;
        return jsonData;
    }
}
