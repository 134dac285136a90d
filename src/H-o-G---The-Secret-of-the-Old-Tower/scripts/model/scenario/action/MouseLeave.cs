namespace HOGFramework.model.scenario.action {
    /// <summary>
    /// The mouse pointer leaves the entity.
    /// </summary>
    public class MouseLeave : EntityAction {

        public MouseLeave() {
        }

        public MouseLeave(Entity entity) : base(entity) {
        }

    }
}
