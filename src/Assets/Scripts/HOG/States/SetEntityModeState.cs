/*
 * Switches an entity's location appearance and/or its performance on or off, then finishes at
 * once. Each switch is optional. A null constructor argument or a missing JSON key means "leave
 * unchanged", and the change* flags record this. SaveToJson writes only the requested keys, so a
 * save and reload keeps the same set of requested changes.
 */
using LitJson;
using HOGFramework.model;
using HOGFramework;


public class SetEntityModeState: LocationState
{
    Entity entity;
    bool changeAppearenceEnabled;
    /// <summary>
    /// The change* flags say whether each value was given; the matching value fields matter only
    /// when their flag is true.
    /// </summary>
    bool changePerformanceEnabled;
    bool appearenceEnabled;
    bool performanceEnabled;

    public SetEntityModeState(Location location)
        : base(location)
    {
    }

    public SetEntityModeState(Location location, Entity entity, bool? appearenceEnabled, bool? performanceEnabled)
        : base(location)
    {
        this.entity = entity;
        this.changeAppearenceEnabled = appearenceEnabled != null;
        this.changePerformanceEnabled = performanceEnabled != null;
        // A null argument yields false here, but the false change flag means it is never applied.
        this.appearenceEnabled = appearenceEnabled.GetValueOrDefault();
        this.performanceEnabled = performanceEnabled.GetValueOrDefault();
    }

    public override void Setup()
    {
        base.Setup();
        // Performance is switched only when both the appearance and its performance exist;
        // otherwise the request is silently skipped.
        if (changePerformanceEnabled && entity.LocationAppearence != null && entity.LocationAppearence.Performance != null)
            entity.LocationAppearence.Performance.Enabled = performanceEnabled;
        if (changeAppearenceEnabled && entity.LocationAppearence != null)
            entity.LocationAppearence.Enabled = appearenceEnabled;
        // The state completes inside Setup and never waits for an Update.
        Status = StateStatus.NeedTeardown;
    }

    public override void LoadFromJson(JsonData data)
    {
        base.LoadFromJson(data);
        // The entity is found by its string form across all of the player's locations, not only
        // this one; SaveToJson writes the same form with entity.ToString().
        entity = Entity.FromString(data["Entity"].ToString(), Player.currentPlayer.Locations);
        changeAppearenceEnabled = data.Exists("AppearenceEnabled");
        if (changeAppearenceEnabled)
            appearenceEnabled = data["AppearenceEnabled"].AsBool();
        changePerformanceEnabled = data.Exists("PerformanceEnabled");
        if (changePerformanceEnabled)
            performanceEnabled = data["PerformanceEnabled"].AsBool();
    }

    public override JsonData SaveToJson()
    {
        var jsonData = base.SaveToJson();
        jsonData["Entity"] = entity.ToString();
        if (changeAppearenceEnabled)
            jsonData["AppearenceEnabled"] = appearenceEnabled;
        if (changePerformanceEnabled)
            jsonData["PerformanceEnabled"] = performanceEnabled;
        return jsonData;
    }
}
