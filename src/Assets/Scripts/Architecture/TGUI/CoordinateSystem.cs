/// <summary>
/// Values are implicit from 0 to 2, and World is 0, the default of an unset field.
/// </summary>
public enum CoordinateSystem {

	World,

	Parent,

	Local

} // enum CoordinateSystem
