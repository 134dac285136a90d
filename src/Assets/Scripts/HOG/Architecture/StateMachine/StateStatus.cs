namespace HOGFramework {

	/// <summary>
	/// NeedSetup is 0, so a freshly created field starts out as NeedSetup.
	/// </summary>
	public enum StateStatus {

		NeedSetup,

		Running,

		NeedTeardown

	} // enum StateStatus

} // namespace HOGFramework
