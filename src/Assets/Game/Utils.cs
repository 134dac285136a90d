/*
 * Shared helpers: a write-once setter, reflection-based JSON save and load of fields marked
 * SerializeField, enum parsing, a folder-safe Base64, path tidying, and colour conversion to and
 * from 0xAARRGGBB. Serialize tags each value with its full type name so Deserialize can create an
 * instance and Load can fill it field by field, recursing into nested values. FlowChannel values
 * use their own SaveToJson and LoadFromJson.
 */
using System;
using System.Reflection;
using LitJson;
using UnityEngine;

namespace HOGFramework {
	public class ReadOnlyException : Exception {
		public ReadOnlyException() : base() {}
	}

	public class Utils {
		public Utils() {
		}

		/// <summary>
		/// Throws if the variable already holds a value; otherwise assigns it and returns whether
		/// the new value is non-null, so storing null leaves the variable writable.
		/// </summary>
		public static bool SetReadOnly<T>(ref T variable, T value) {
			if (variable != null) {
				throw new ReadOnlyException ();
			}
			variable = value;
			if (variable == null) {
				return false;
			}
			return true;
		}

		public static JsonData Serialize(object value) {
			if (value == null) {
				return null;
			}
			Type type = value.GetType();
			JsonData data = new JsonData();
			data["__Type"] = type.FullName;
			if (type.IsPrimitive) {
				data["Value"] = new JsonData(value);
			}
			else if (type == typeof(FlowChannel) || type.IsSubclassOf(typeof(FlowChannel))) {
				data["Value"] = (value as FlowChannel).SaveToJson();
			}
			else {
				data["Value"] = new JsonData(JsonType.Object);
				// Walks from the runtime type up to object, reading the fields declared at each
				// level so private fields of base classes are included.
				while (type != typeof(object)) {
					foreach (FieldInfo serializedMember in type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic)) {
						if (serializedMember.GetCustomAttributes(typeof(UnityEngine.SerializeField), false).Length == 0) {
							continue;
						}
						JsonData serializedData = Serialize(serializedMember.GetValue(value));
						// Null field values are left out, so Load leaves those fields at their
						// constructed values.
						if (serializedData == null) {
							continue;
						}
						// Keys are TypeFullName:FieldName, so same-named fields on different
						// levels stay apart.
						data["Value"][type.FullName + ":" + serializedMember.Name] = serializedData;
					}
					type = type.BaseType;
				}
			}

			return data;
		}

		/// <summary>
		/// The stored type must be assignable to the target's runtime type. Primitives are parsed
		/// from their text with invariant culture and replace target outright, which is why target
		/// is passed by ref.
		/// </summary>
		public static void Load(JsonData data, ref object target) {
			Type type = Type.GetType(data["__Type"].ToString());
			if (!target.GetType().IsAssignableFrom(type)) {
				throw new Exception();
			}
			if (type.IsPrimitive) {
				target = Convert.ChangeType(data["Value"].ToString(), type, System.Globalization.CultureInfo.InvariantCulture);
				return;
			}
			JsonData serialized = data["Value"];
			if (type == typeof(FlowChannel) || type.IsSubclassOf(typeof(FlowChannel))) {
				(target as FlowChannel).LoadFromJson(serialized);
				return;
			}
			foreach(string name in serialized.GetNames()) {
				string[] names = name.Split(':');
				// Splits each key at ':' back into the declaring type and the field name, then
				// fills the field from its nested entry.
				Type current = Type.GetType(names[0]);
				FieldInfo field = current.GetField(names[1], BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
				field.SetValue(target, Deserialize(serialized[name]));
			}
		}
		
		/// <summary>
		/// Creates the stored type with its parameterless constructor, then fills the new object
		/// through Load.
		/// </summary>
		public static object Deserialize(JsonData data) {
			Type type = Type.GetType(data["__Type"].ToString());
			object obj = Activator.CreateInstance(type);
			Load(data, ref obj);
			return obj;
		}

		public static T StringToEnum<T>(string value) {
			return (T)Enum.Parse(typeof(T), value);
		}

		/// <summary>
		/// Base64 of the UTF-8 text, with '/' and '+' replaced so that it can name a folder.
		/// </summary>
		public static string EncodeTo64(string value) {
			return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(value)).Replace('/', '_').Replace('+', '-');
		}

		public static string DecodeFrom64(string value) {
			// Restores '/' and '+' before decoding, reversing EncodeTo64.
			return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(value.Replace('_', '/').Replace('-', '+')));
		}

		/// <summary>
		/// The last part of a file or folder path.
		/// </summary>
		public static string GetFileName(string path) {
			return System.IO.Path.GetFileName(path.TrimEnd('/', '\\'));
		}

		/// <summary>
		/// A resource path with forward slashes only.
		/// </summary>
		public static string CorrectPath(string path) {
			return path.Replace('\\', '/');
		}

		/// <summary>
		/// "0xAARRGGBB" to a colour.
		/// </summary>
		public static Color StringToColor(string value) {
			uint argb = Convert.ToUInt32(value, 16);
			// Example: 0x80FF0000 gives r=1, g=0, b=0 and a=128/255.
			return new Color(((argb >> 16) & 0xFF) / 255f, ((argb >> 8) & 0xFF) / 255f, (argb & 0xFF) / 255f, ((argb >> 24) & 0xFF) / 255f);
		}

		/// <summary>
		/// A colour as 0xAARRGGBB.
		/// </summary>
		public static uint ColorToUInt(Color color) {
			// Channels are clamped to 0..1 and rounded, so a colour from StringToColor converts
			// back to the same number.
			return ((uint)Mathf.RoundToInt(Mathf.Clamp01(color.a) * 255) << 24)
				| ((uint)Mathf.RoundToInt(Mathf.Clamp01(color.r) * 255) << 16)
				| ((uint)Mathf.RoundToInt(Mathf.Clamp01(color.g) * 255) << 8)
				| (uint)Mathf.RoundToInt(Mathf.Clamp01(color.b) * 255);
		}
	}
}
