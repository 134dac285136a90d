// Stand-in for the missing part of LitJson: reads JSON text into JsonData through System.Text.Json.
using System.IO;
using System.Text.Json;

namespace LitJson
{
	public static class JsonMapper
	{
		static readonly JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

		public static JsonData ToObject(TextReader reader)
		{
			return ToObject(reader.ReadToEnd());
		}

		public static JsonData ToObject(string json)
		{
			using (var document = JsonDocument.Parse(json, options)) return Convert(document.RootElement);
		}

		static JsonData Convert(JsonElement element)
		{
			var data = new JsonData();
			switch (element.ValueKind) {
				case JsonValueKind.Object:
					data.SetJsonType(JsonType.Object);
					foreach (var property in element.EnumerateObject()) data[property.Name] = Convert(property.Value);
					break;
				case JsonValueKind.Array:
					data.SetJsonType(JsonType.Array);
					foreach (var item in element.EnumerateArray()) data.Add(Convert(item));
					break;
				case JsonValueKind.String: data.SetString(element.GetString()); break;
				case JsonValueKind.True: data.SetBoolean(true); break;
				case JsonValueKind.False: data.SetBoolean(false); break;
				case JsonValueKind.Number:
					int i;
					long l;
					if (element.TryGetInt32(out i)) data.SetInt(i);
					else if (element.TryGetInt64(out l)) data.SetLong(l);
					else data.SetDouble(element.GetDouble());
					break;
				default: return null;
			}
			return data;
		}
	}
}
