namespace HOGFramework.systems {
    /// <summary>
    /// The framework's name for the game's logger (Logger.Log appends to "general.log").
    /// </summary>
    public class Logger : global::Logger {
    }
}
