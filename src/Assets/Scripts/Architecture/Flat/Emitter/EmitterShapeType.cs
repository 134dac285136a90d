/// <summary>
/// Values are implicit from declaration order, so inserting a member renumbers the ones after it.
/// </summary>
public enum EmitterShapeType {

	Rectangle,

	Ellipse

} // enum EmitterShapeType
