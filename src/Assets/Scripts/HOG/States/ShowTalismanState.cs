/*
 * Shows the talisman popup and stays running until it closes, polling TalismanPopup.Instance in
 * Update. It persists no data of its own and saves as null while running.
 */
using LitJson;
using HOGFramework.model;
using HOGFramework;


public class ShowTalismanState: LocationState
{
    public ShowTalismanState(Location location)
        : base(location)
    {
    }


    public override void Setup()
    {
        base.Setup();
        TalismanPopup.Show(GameController.Instance.transform);
    }

    public override void Update()
    {
        base.Update();
        if (TalismanPopup.Instance == null)
            Status = StateStatus.NeedTeardown;
    }

    public override void Rewind()
    {
        base.Rewind();
        // Rewind closes out a running state without waiting for the popup.
        if (Status == HOGFramework.StateStatus.Running)
            Status = HOGFramework.StateStatus.NeedTeardown;
    }

    public override JsonData SaveToJson()
    {
        if (Status == HOGFramework.StateStatus.Running)
            return null;

        return base.SaveToJson();
    }
}
