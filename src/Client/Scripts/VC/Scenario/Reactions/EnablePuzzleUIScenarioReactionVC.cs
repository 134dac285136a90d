/*
 * Shows the puzzle overlay through the topmost location's LocationVC taken as a PuzzleVC;
 * PuzzleVC.EnablePuzzleUI ignores repeat calls.
 */
using HOGFramework.model.scenario.reaction;

public class EnablePuzzleUIScenarioReactionVC : ScenarioReactionVC
{
    public static void Invoke(EnablePuzzleUI reaction)
    {
        (HOGFramework.model.Player.currentPlayer.TopmostLocation.LocationScript.LocationVC as PuzzleVC).EnablePuzzleUI();
    }
}
