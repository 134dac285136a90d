/*
 * Loads Config.json once, on first use of Config, into shared JsonData; a missing file yields
 * empty JsonData.
 */
using LitJson;
using System.IO;
using System.Xml.Serialization;

public class Config {
	public static readonly JsonData Data;

	static Config () {
		if (File.Exists("Config.json")) {
			using (TextReader reader = new StreamReader("Config.json")) {
				Data = JsonMapper.ToObject(reader);
			}
		} else {
			Data = new JsonData();
		}
	}
}
