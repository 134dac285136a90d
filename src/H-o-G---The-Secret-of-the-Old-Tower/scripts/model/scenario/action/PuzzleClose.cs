namespace HOGFramework.model.scenario.action {
    /// <summary>
    /// The player closes the puzzle.
    /// </summary>
    public class PuzzleClose : LocationAction {

        public PuzzleClose() {
        }

        public PuzzleClose(Location location) : base(location) {
        }

    }
}
