/// <summary>
/// Location is 0, so it is the value of an unset EntityDisposition.
/// </summary>
public enum EntityDisposition {

	Location,

	Inventory,

	Cursor

} // enum EntityDisposition
