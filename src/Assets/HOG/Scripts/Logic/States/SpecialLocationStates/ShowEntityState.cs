/*
 * Enables an entity's appearance in its location and optionally its performance, then ends at
 * once. Performance depends on appearance: it is enabled only inside the appearance branch. Asking
 * for performance alone throws. The entity is saved by id and looked up in this state's own
 * location on load.
 */
using HOGFramework;
using HOGFramework.model;
using LitJson;
using System;

public class ShowEntityState : LocationState
{
    public ShowEntityState(Location location)
        : base(location)
    {

    }

    public ShowEntityState(Location location, Entity entity, bool activateAppearence, bool activatePerformance) : base(location)
    {
        Entity = entity;
        ActivateAppearence = activateAppearence;
        ActivatePerformance = activatePerformance;
    }

    public Entity Entity { get; private set; }

    public bool ActivateAppearence { get; private set; }

    public bool ActivatePerformance { get; private set; }

    public override void Setup()
    {
        base.Setup();

        // With both flags false, Setup does nothing and simply finishes.
        if (ActivateAppearence)
        {
            Entity.LocationAppearence.Enabled = true;
            if (ActivatePerformance)
            {
                Entity.LocationAppearence.Performance.Enabled = true;
            }
        }
        else if (ActivatePerformance)
        {
            throw new Exception("Cannot activate performance without activating appearence");
        }

        Status = StateStatus.NeedTeardown;
    }

    public override void LoadFromJson(JsonData data)
    {
        base.LoadFromJson(data);
        // Only entities of this state's location can be restored. Both flags are required keys,
        // with no defaults.
        Entity = Location.Entities[data["Entity"].ToString()];
        ActivateAppearence = data["ActivateAppearence"].AsBool();
        ActivatePerformance = data["ActivatePerformance"].AsBool();
    }

    public override JsonData SaveToJson()
    {
        JsonData json = base.SaveToJson();
        json["Entity"] = Entity.ID;
        json["ActivateAppearence"] = ActivateAppearence;
        json["ActivatePerformance"] = ActivatePerformance;
        return json;
    }
}
