// Stand-in for the missing part of LitJson: writes JsonData as JSON text through System.Text.Json.
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace LitJson
{
	public class JsonWriter
	{
		readonly TextWriter writer;

		public bool PrettyPrint { get; set; }

		public JsonWriter() : this(new StringWriter()) { }

		public JsonWriter(TextWriter writer)
		{
			this.writer = writer;
		}

		public void Write(JsonData data)
		{
			var stream = new MemoryStream();
			var options = new JsonWriterOptions { Indented = PrettyPrint, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
			using (var json = new Utf8JsonWriter(stream, options)) WriteValue(json, data);
			writer.Write(Encoding.UTF8.GetString(stream.ToArray()));
		}

		static void WriteValue(Utf8JsonWriter json, JsonData data)
		{
			if (data == null) {
				json.WriteNullValue();
				return;
			}
			switch (data.GetJsonType()) {
				case JsonType.Object:
					json.WriteStartObject();
					foreach (var member in data.Members) {
						json.WritePropertyName(member.Key);
						WriteValue(json, member.Value);
					}
					json.WriteEndObject();
					break;
				case JsonType.Array:
					json.WriteStartArray();
					foreach (var item in data.Items) WriteValue(json, item);
					json.WriteEndArray();
					break;
				case JsonType.String: json.WriteStringValue(data.GetString()); break;
				case JsonType.Boolean: json.WriteBooleanValue(data.GetBoolean()); break;
				case JsonType.Int:
				case JsonType.Long: json.WriteNumberValue(data.GetLong()); break;
				case JsonType.Double: json.WriteNumberValue(data.GetDouble()); break;
				default: json.WriteNullValue(); break;
			}
		}

		public override string ToString()
		{
			return writer.ToString();
		}
	}
}
