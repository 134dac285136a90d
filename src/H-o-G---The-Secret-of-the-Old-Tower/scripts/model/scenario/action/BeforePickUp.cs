namespace HOGFramework.model.scenario.action {
    /// <summary>
    /// The entity is about to be picked up (its pick-up animation starts).
    /// </summary>
    public class BeforePickUp : EntityAction {

        public BeforePickUp() {
        }

        public BeforePickUp(Entity entity) : base(entity) {
        }

    }
}
