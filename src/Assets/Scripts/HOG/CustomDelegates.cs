namespace HOGFramework {

	/// <summary>
	/// Generic callback with a single argument, which is named sender.
	/// </summary>
	public delegate void Callback<T>(T sender);

} // namespace HOGFramework
