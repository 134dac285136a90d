/*
 * A one-shot state: Setup adds the entry to the current player's journal, optionally silently, and
 * asks for teardown in the same call, so the queue removes it at once. The entry and the flag
 * round-trip through the JSON keys Entry and Silent, and Silent defaults to false.
 */
using LitJson;
using HOGFramework.model;
using HOGFramework;


public class AddJournalEntryState: LocationState
{
    string entry;
    bool silent;

    public AddJournalEntryState(Location location)
        : base(location)
    {
    }

    public AddJournalEntryState(Location location, string entry, bool silent)
        : base(location)
    {
        this.entry = entry;
        this.silent = silent;
    }

    public override void Setup()
    {
        base.Setup();
        Player.currentPlayer.AddJournalEntry(entry, silent);
        Status = StateStatus.NeedTeardown;
    }

    public override void LoadFromJson(JsonData data)
    {
        base.LoadFromJson(data);
        entry = data["Entry"].ToString();
        silent = data.AsBool("Silent", false);
    }

    public override JsonData SaveToJson()
    {
        var jsonData = base.SaveToJson();
        jsonData["Entry"] = entry;
        jsonData["Silent"] = silent;
        return jsonData;
    }
}
