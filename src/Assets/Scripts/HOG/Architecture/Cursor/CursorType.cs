namespace HOGFramework {

	/// <summary>
	/// None is 0, so an unset CursorType field reads as None.
	/// </summary>
	public enum CursorType {

		None,

		Pointer,

		Take,

		Inspect,

		Talk,

		Solve,

		Frozen

	} // enum CursorType

} // namespace HOGFramework
