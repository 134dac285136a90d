namespace HOGFramework.model.entity {

	/// <summary>
	/// Generic is 0, so it is the value of an unset PickUpMode.
	/// </summary>
	public enum PickUpMode {

		Generic,

		ToInventory,

		Zoom,

		ZoomToJournal,

		ZoomToInventory

	} // enum PickUpMode

} // namespace HOGFramework.model.entity
