namespace HOGFramework.model.scenario.action {
    /// <summary>
    /// The player clicks the map button.
    /// </summary>
    public class ClickOnMap : ScenarioAction {

        public ClickOnMap() {
        }

    }
}
