namespace HOGFramework.model.scenario.action {
    /// <summary>
    /// The player releases the mouse button on the entity.
    /// </summary>
    public class MouseUp : EntityAction {

        public MouseUp() {
        }

        public MouseUp(Entity entity) : base(entity) {
        }

    }
}
