/*
 * Starts a named location animation in a location that may differ from the state's own, then ends
 * at once. LocationForPlaying defaults to the owning location and is replaced from the saved id on
 * load. The view controller for that location is fetched lazily and cached.
 */
using HOGFramework;
using HOGFramework.model;
using LitJson;
using UnityEngine;

public class RemotePlayAnimationState : LocationState
{
    private LocationVC locationForPlayingVC;

    public RemotePlayAnimationState(Location location)
        : base(location)
    {
        LocationForPlaying = location;
    }

    public RemotePlayAnimationState(Location location, string animationId) : base(location)
    {
        AnimationID = animationId;
        LocationForPlaying = location;
    }

    public string AnimationID { get; private set; }

    public Location LocationForPlaying { get; private set; }

    public LocationVC LocationForPlayingVC
    {
        get
        {
            // Cached after the first lookup, so later calls keep the same controller even if
            // LocationForPlaying changes.
            if (locationForPlayingVC == null)
            {
                locationForPlayingVC = GameController.Instance.GetLocationVC(LocationForPlaying);
            }
            return locationForPlayingVC;
        }
    }

    private FlatAnimation Animation
    {
        get { return LocationForPlayingVC.GetActiveAnimation(AnimationID); }
    }

    public override void Setup()
    {
        base.Setup();

        // Queued on the target location's script main channel, not on the view controller, so this
        // works through the model.
        LocationForPlaying.LocationScript.MainChannel.AddLocAnimation(AnimationID);

        Status = StateStatus.NeedTeardown;
    }

    public override void LoadFromJson(JsonData data)
    {
        base.LoadFromJson(data);
        AnimationID = data["AnimationID"].ToString();
        // The saved id must exist in the player's location table, or the indexer lookup fails.
        LocationForPlaying = Player.currentPlayer.Locations[data["LocationForPlaying"].ToString()];
    }

    public override JsonData SaveToJson()
    {
        JsonData json = base.SaveToJson();
        json["AnimationID"] = AnimationID;
        json["LocationForPlaying"] = LocationForPlaying.ID;
        return json;
    }
}
