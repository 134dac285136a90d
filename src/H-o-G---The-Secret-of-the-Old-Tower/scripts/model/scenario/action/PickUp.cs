namespace HOGFramework.model.scenario.action {
    /// <summary>
    /// The entity has been picked up.
    /// </summary>
    public class PickUp : EntityAction {

        public PickUp() {
        }

        public PickUp(Entity entity) : base(entity) {
        }

    }
}
