/*
 * Picks up a given entity through the view controller of the location that owns it, then ends at
 * once. The entity is saved as its string form and resolved against the player's locations on
 * load. A missing PickUpMode defaults to Generic.
 */
using HOGFramework;
using HOGFramework.model;
using LitJson;
using HOGFramework.model.entity;

public class PickUpEntityState : LocationState
{
    public PickUpEntityState(Location location)
        : base(location)
    {

    }

    public PickUpEntityState(Location location, Entity entity, PickUpMode pickUpMode) : base(location)
    {
        Entity = entity;
        PickUpMode = pickUpMode;
    }

    public Entity Entity { get; private set; }

    public PickUpMode PickUpMode { get; private set; }

    public override void Setup()
    {
        base.Setup();
        // The controller is looked up from the entity's own location, which need not be the
        // state's location.
        LocationVC locationVC = GameController.Instance.GetLocationVC(Entity.Location);
        locationVC.PickupEntity(locationVC.GetEntityVC(Entity), PickUpMode);

        Status = StateStatus.NeedTeardown;
    }

    public override void LoadFromJson(JsonData data)
    {
        base.LoadFromJson(data);
        // Resolved against all the player's locations, with this state's location passed as
        // context.
        Entity = Entity.FromString(data["Entity"].ToString(), Player.currentPlayer.Locations, Location);
        PickUpMode = Utils.StringToEnum<PickUpMode>(data.AsString("PickUpMode", "Generic"));
    }

    public override JsonData SaveToJson()
    {
        JsonData json = base.SaveToJson();
        json["Entity"] = Entity.ToString();
        json["PickUpMode"] = PickUpMode.ToString();
        return json;
    }
}
