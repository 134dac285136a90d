namespace HOGFramework.model.scenario.action {
    /// <summary>
    /// The mouse pointer enters the entity.
    /// </summary>
    public class MouseEnter : EntityAction {

        public MouseEnter() {
        }

        public MouseEnter(Entity entity) : base(entity) {
        }

    }
}
