namespace FlatFramework {

	/// <summary>
	/// Members are numbered implicitly from 0 to 2 in declaration order.
	/// </summary>
	public enum UrlType {

		ResourcesRelative,

		ResourcesRelativeWithoutExtension,

		ApplicationFolderRelative

	} // enum UrlType

} // namespace FlatFramework
