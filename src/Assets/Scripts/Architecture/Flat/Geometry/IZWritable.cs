public interface IZWritable {

	/// <summary>
	/// The nullable return lets null mean that no Z value is forced.
	/// </summary>
	float? GetForcedZ();

	bool SetZ(float value);

} // interface IZWritable
