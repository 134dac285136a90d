/*
 * Shows or hides the HUD's controls container according to the reaction's Visible flag.
 */
using HOGFramework.model.scenario.reaction;

public class SetHUDVisibilityScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(SetHUDVisibility reaction)
    {
        GameController.Instance.hud.ControlsContainer.Active = reaction.Visible;
    }
}
