namespace HOGFramework.model.scenario.action {
    /// <summary>
    /// The player enters the location.
    /// </summary>
    public class EnterLocation : LocationAction {

        public EnterLocation() {
        }

        public EnterLocation(Location location) : base(location) {
        }

    }
}
