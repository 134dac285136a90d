/*
 * Conversion callbacks for importing values, typed and untyped, plus a factory that creates new
 * wrapper values.
 */
namespace LitJson {
	public delegate TValue ImporterFunc<TJson,TValue> (TJson input);
	delegate object ImporterFunc (object input);
	public delegate IJsonWrapper WrapperFactory ();

} // namespace LitJson
