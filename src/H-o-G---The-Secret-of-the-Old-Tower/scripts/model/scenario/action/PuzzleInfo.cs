namespace HOGFramework.model.scenario.action {
    /// <summary>
    /// The player asks for the puzzle's description.
    /// </summary>
    public class PuzzleInfo : LocationAction {

        public PuzzleInfo() {
        }

        public PuzzleInfo(Location location) : base(location) {
        }

    }
}
