/*
 * A one-shot state that hands an entity to its location's list of entities to disable, and leaves
 * the entity itself unchanged. The entity is saved as its string form and resolved on load among
 * the current player's locations, relative to this location.
 */
using LitJson;
using HOGFramework.model;
using HOGFramework;


public class DisableEntityOnExitState: LocationState
{
    Entity entity;

    public DisableEntityOnExitState(Location location)
        : base(location)
    {
    }

    public DisableEntityOnExitState(Location location, Entity entity)
        : base(location)
    {
        this.entity = entity;
    }

    public override void Setup()
    {
        base.Setup();
        Location.AddEntityToDisable(entity);
        Status = StateStatus.NeedTeardown;
    }

    public override void LoadFromJson(JsonData data)
    {
        base.LoadFromJson(data);
        entity = Entity.FromString(data["Entity"].ToString(), Player.currentPlayer.Locations, Location);
    }

    public override JsonData SaveToJson()
    {
        var jsonData = base.SaveToJson();
        jsonData["Entity"] = entity.ToString();
        return jsonData;
    }
}
