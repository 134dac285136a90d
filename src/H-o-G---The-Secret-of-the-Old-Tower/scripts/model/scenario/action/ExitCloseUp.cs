namespace HOGFramework.model.scenario.action {
    /// <summary>
    /// The player closes the close-up.
    /// </summary>
    public class ExitCloseUp : ScenarioAction {

        public ExitCloseUp() {
        }

    }
}
