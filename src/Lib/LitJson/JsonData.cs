/*
 * Adds convenience readers and a Color conversion to LitJson's JsonData. Keyed readers return the
 * caller's default whenever Exists reports the key absent. Value readers accept strings as well as
 * native numbers or booleans, parsing them with the invariant culture. Colours are written as an
 * object with R, G, B and A numbers and read back by AsColor.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace LitJson {
	/// <summary>
	/// The game's own helpers on JsonData. A missing key and a JSON null read alike as absent.
	/// </summary>
	public partial class JsonData {
		public JsonData (JsonType type) {
			SetJsonType(type);
		}

		public static implicit operator JsonData (Color color) {
			var data = new JsonData(JsonType.Object);
			data["R"] = color.r;
			data["G"] = color.g;
			data["B"] = color.b;
			data["A"] = color.a;
			return data;
		}

		public bool Exists (string key) {
			// Non-objects answer false instead of being indexed; a key that holds JSON null counts
			// as absent.
			return IsObject && IndexOfKey(key) >= 0 && this[key] != null;
		}

		public IEnumerable<string> GetNames () {
			return Keys;
		}

		public string AsString (string key) {
			return AsString(key, null);
		}

		public string AsString (string key, string defaultValue) {
			return Exists(key) ? this[key].ToString() : defaultValue;
		}

		public bool AsBool () {
			// Strings go through bool.Parse, so only "true" or "false" are accepted, in any letter
			// case. Numbers count as true when nonzero, so 2 reads as true.
			if (IsString) return bool.Parse(GetString());
			return IsBoolean ? GetBoolean() : AsSingle() != 0;
		}

		public bool AsBool (string key) {
			return AsBool(key, false);
		}

		public bool AsBool (string key, bool defaultValue) {
			return Exists(key) ? this[key].AsBool() : defaultValue;
		}

		public int AsInt32 () {
			if (IsString) return int.Parse(GetString(), CultureInfo.InvariantCulture);
			// Doubles truncate toward zero: 2.9 becomes 2, and -2.9 becomes -2.
			return IsDouble ? (int)GetDouble() : (int)GetLong();
		}

		public float AsSingle () {
			if (IsString) return float.Parse(GetString(), CultureInfo.InvariantCulture);
			return IsDouble ? (float)GetDouble() : GetLong();
		}

		public float AsSingle (string key, float defaultValue) {
			return Exists(key) ? this[key].AsSingle() : defaultValue;
		}

		public Color AsColor () {
			// All four channels are required, and each one may be a number or a numeric string.
			return new Color(this["R"].AsSingle(), this["G"].AsSingle(), this["B"].AsSingle(), this["A"].AsSingle());
		}
	}

} // namespace LitJson
