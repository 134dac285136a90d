/*
 * A one-shot state that sets whether the topmost location view may be closed, then finishes in the
 * same Setup. The flag is stored under AllowClosing, and it is true when that key is absent.
 */
using LitJson;
using HOGFramework.model;
using HOGFramework;


public class AllowCloseUpClosingState: LocationState
{
    bool allowClosing;

    public AllowCloseUpClosingState(Location location)
        : base(location)
    {
    }

    public AllowCloseUpClosingState(Location location, bool allowClosing)
        : base(location)
    {
        this.allowClosing = allowClosing;
    }

    public override void Setup()
    {
        base.Setup();
        LocationVC topmostLocationVC = GameController.Instance.GetTopmostLocationVC();
        // Only a CloseupVC or a CloseupPuzzleVC is changed. Any other topmost view, or none at all
        // (the is test is false for null), is left alone, and the state still finishes.
        if (topmostLocationVC is CloseupVC)
            (topmostLocationVC as CloseupVC).SetAllowClosing(allowClosing);
        else if (topmostLocationVC is CloseupPuzzleVC)
            (topmostLocationVC as CloseupPuzzleVC).SetAllowClosing(allowClosing);
        Status = StateStatus.NeedTeardown;
    }

    public override void LoadFromJson(JsonData data)
    {
        base.LoadFromJson(data);
        allowClosing = data.AsBool("AllowClosing", true);
    }

    public override JsonData SaveToJson()
    {
        var jsonData = base.SaveToJson();
        jsonData["AllowClosing"] = allowClosing;
        return jsonData;
    }
}
