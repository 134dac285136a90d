namespace HOGFramework.model.scenario.action {
    /// <summary>
    /// The player clicks the journal button.
    /// </summary>
    public class ClickOnJournal : ScenarioAction {

        public ClickOnJournal() {
        }

    }
}
