// Stand-in for the missing part of LitJson: the JSON value the game reads and writes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;

namespace LitJson
{
	public partial class JsonData : IJsonWrapper
	{
		JsonType type;
		bool boolean;
		double number;
		long integer;
		string text;
		List<JsonData> list;
		List<KeyValuePair<string, JsonData>> members;

		public JsonData() { }
		public JsonData(bool value) { SetBoolean(value); }
		public JsonData(int value) { SetInt(value); }
		public JsonData(long value) { SetLong(value); }
		public JsonData(double value) { SetDouble(value); }
		public JsonData(string value) { SetString(value); }

		public JsonData(object value)
		{
			if (value is bool) SetBoolean((bool)value);
			else if (value is int) SetInt((int)value);
			else if (value is long) SetLong((long)value);
			else if (value is float) SetDouble((float)value);
			else if (value is double) SetDouble((double)value);
			else if (value is string) SetString((string)value);
			else throw new ArgumentException("Unable to wrap the given object with JsonData");
		}

		public static implicit operator JsonData(bool value) { return new JsonData(value); }
		public static implicit operator JsonData(int value) { return new JsonData(value); }
		public static implicit operator JsonData(long value) { return new JsonData(value); }
		public static implicit operator JsonData(double value) { return new JsonData(value); }
		public static implicit operator JsonData(string value) { return value == null ? null : new JsonData(value); }

		public static explicit operator bool(JsonData data) { return data.GetBoolean(); }
		public static explicit operator int(JsonData data) { return data.GetInt(); }
		public static explicit operator long(JsonData data) { return data.GetLong(); }
		public static explicit operator double(JsonData data) { return data.GetDouble(); }
		public static explicit operator string(JsonData data) { return data.GetString(); }

		public bool IsArray { get { return type == JsonType.Array; } }
		public bool IsBoolean { get { return type == JsonType.Boolean; } }
		public bool IsDouble { get { return type == JsonType.Double; } }
		public bool IsInt { get { return type == JsonType.Int; } }
		public bool IsLong { get { return type == JsonType.Long; } }
		public bool IsObject { get { return type == JsonType.Object; } }
		public bool IsString { get { return type == JsonType.String; } }

		public JsonType GetJsonType() { return type; }

		public void SetJsonType(JsonType value)
		{
			if (type == value) return;
			type = value;
			list = value == JsonType.Array ? new List<JsonData>() : null;
			members = value == JsonType.Object ? new List<KeyValuePair<string, JsonData>>() : null;
		}

		public bool GetBoolean() { Expect(JsonType.Boolean); return boolean; }
		public double GetDouble() { Expect(JsonType.Double); return number; }
		public int GetInt() { Expect(JsonType.Int); return (int)integer; }
		public long GetLong() { Expect(JsonType.Long, JsonType.Int); return integer; }
		public string GetString() { Expect(JsonType.String); return text; }

		public void SetBoolean(bool value) { SetJsonType(JsonType.Boolean); boolean = value; }
		public void SetDouble(double value) { SetJsonType(JsonType.Double); number = value; }
		public void SetInt(int value) { SetJsonType(JsonType.Int); integer = value; }
		public void SetLong(long value) { SetJsonType(JsonType.Long); integer = value; }
		public void SetString(string value) { SetJsonType(JsonType.String); text = value; }

		void Expect(JsonType expected, JsonType other = JsonType.None)
		{
			if (type != expected && (other == JsonType.None || type != other))
				throw new InvalidOperationException(string.Format("JsonData holds {0}, not {1}", type, expected));
		}

		List<JsonData> AsList()
		{
			if (type == JsonType.None) SetJsonType(JsonType.Array);
			Expect(JsonType.Array);
			return list;
		}

		List<KeyValuePair<string, JsonData>> AsMembers()
		{
			if (type == JsonType.None) SetJsonType(JsonType.Object);
			Expect(JsonType.Object);
			return members;
		}

		int IndexOfKey(string key)
		{
			var entries = AsMembers();
			for (int i = 0; i < entries.Count; i++) {
				if (entries[i].Key == key) return i;
			}
			return -1;
		}

		/// <summary>
		/// A value that is neither an array nor an object gives 0 in this stub, unlike LitJson,
		/// which throws InvalidOperationException.
		/// </summary>
		public int Count {
			get { return type == JsonType.Array ? list.Count : type == JsonType.Object ? members.Count : 0; }
		}

		public JsonData this[string key] {
			get {
				int index = IndexOfKey(key);
				if (index < 0) throw new KeyNotFoundException(string.Format("The given key '{0}' was not present", key));
				return members[index].Value;
			}
			set {
				int index = IndexOfKey(key);
				var entry = new KeyValuePair<string, JsonData>(key, value);
				if (index < 0) members.Add(entry);
				else members[index] = entry;
			}
		}

		public JsonData this[int index] {
			get { return type == JsonType.Object ? members[index].Value : AsList()[index]; }
			set {
				if (type == JsonType.Object) members[index] = new KeyValuePair<string, JsonData>(members[index].Key, value);
				else AsList()[index] = value;
			}
		}

		public int Add(object value)
		{
			var list = AsList();
			list.Add(ToJsonData(value));
			return list.Count - 1;
		}

		public ICollection<string> Keys {
			get {
				var keys = new List<string>();
				foreach (var entry in AsMembers()) keys.Add(entry.Key);
				return keys;
			}
		}

		public override string ToString()
		{
			switch (type) {
				case JsonType.Array: return "JsonData array";
				case JsonType.Object: return "JsonData object";
				case JsonType.Boolean: return boolean.ToString();
				case JsonType.Double: return number.ToString(CultureInfo.InvariantCulture);
				case JsonType.Int:
				case JsonType.Long: return integer.ToString(CultureInfo.InvariantCulture);
				case JsonType.String: return text;
				default: return "Uninitialized JsonData";
			}
		}

		public string ToJson()
		{
			var writer = new JsonWriter();
			ToJson(writer);
			return writer.ToString();
		}

		public void ToJson(JsonWriter writer)
		{
			writer.Write(this);
		}

		internal IEnumerable<JsonData> Items { get { return list; } }
		internal IEnumerable<KeyValuePair<string, JsonData>> Members { get { return members; } }

		// The non-generic collection views that IJsonWrapper asks for.
		bool IList.IsFixedSize { get { return false; } }
		bool IList.IsReadOnly { get { return false; } }
		object IList.this[int index] { get { return this[index]; } set { this[index] = ToJsonData(value); } }
		void IList.Clear() { AsList().Clear(); }
		/// <summary>
		/// The stub does not override Equals, so Contains, IndexOf and Remove compare by reference
		/// and never match a freshly wrapped value such as 5. LitJson's JsonData compares the held
		/// values.
		/// </summary>
		bool IList.Contains(object value) { return AsList().Contains(ToJsonData(value)); }
		int IList.IndexOf(object value) { return AsList().IndexOf(ToJsonData(value)); }
		void IList.Insert(int index, object value) { AsList().Insert(index, ToJsonData(value)); }
		void IList.Remove(object value) { AsList().Remove(ToJsonData(value)); }
		void IList.RemoveAt(int index) { AsList().RemoveAt(index); }
		bool ICollection.IsSynchronized { get { return false; } }
		object ICollection.SyncRoot { get { return this; } }
		void ICollection.CopyTo(Array array, int index) { ((ICollection)AsList()).CopyTo(array, index); }
		IEnumerator IEnumerable.GetEnumerator() { return type == JsonType.Object ? ((IDictionary)this).GetEnumerator() : AsList().GetEnumerator(); }

		bool IDictionary.IsFixedSize { get { return false; } }
		bool IDictionary.IsReadOnly { get { return false; } }
		ICollection IDictionary.Keys { get { return (ICollection)Keys; } }
		ICollection IDictionary.Values {
			get {
				var values = new List<JsonData>();
				foreach (var entry in AsMembers()) values.Add(entry.Value);
				return values;
			}
		}
		object IDictionary.this[object key] { get { return this[(string)key]; } set { this[(string)key] = ToJsonData(value); } }
		object IOrderedDictionary.this[int index] { get { return this[index]; } set { this[index] = ToJsonData(value); } }
		/// <summary>
		/// A key already present is overwritten here, unlike LitJson, whose IDictionary.Add throws
		/// ArgumentException for a duplicate key.
		/// </summary>
		void IDictionary.Add(object key, object value) { this[(string)key] = ToJsonData(value); }
		void IDictionary.Clear() { AsMembers().Clear(); }
		bool IDictionary.Contains(object key) { return IndexOfKey((string)key) >= 0; }
		void IDictionary.Remove(object key) { int index = IndexOfKey((string)key); if (index >= 0) members.RemoveAt(index); }
		IDictionaryEnumerator IDictionary.GetEnumerator() { return ((IOrderedDictionary)this).GetEnumerator(); }
		IDictionaryEnumerator IOrderedDictionary.GetEnumerator() { return new OrderedDictionaryEnumerator(AsMembers().GetEnumerator()); }
		void IOrderedDictionary.Insert(int index, object key, object value) { AsMembers().Insert(index, new KeyValuePair<string, JsonData>((string)key, ToJsonData(value))); }
		void IOrderedDictionary.RemoveAt(int index) { AsMembers().RemoveAt(index); }

		static JsonData ToJsonData(object value)
		{
			return value == null || value is JsonData ? (JsonData)value : new JsonData(value);
		}
	}
}
