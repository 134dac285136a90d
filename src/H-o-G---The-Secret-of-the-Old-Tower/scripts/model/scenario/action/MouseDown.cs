namespace HOGFramework.model.scenario.action {
    /// <summary>
    /// The player presses the mouse button on the entity.
    /// </summary>
    public class MouseDown : EntityAction {

        public MouseDown() {
        }

        public MouseDown(Entity entity) : base(entity) {
        }

    }
}
