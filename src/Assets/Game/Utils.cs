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
			data["__Type"] = type.Name;
			if (type.IsPrimitive) {
				data["Value"] = new JsonData(value);
			}
			else if (type == typeof(FlowChannel) || type.IsSubclassOf(typeof(FlowChannel))) {
				data["Value"] = (value as FlowChannel).SaveToJson();
			}
			else {
				data["Value"] = new JsonData(JsonType.Object);
				while (type != typeof(object)) {
					foreach (FieldInfo serializedMember in type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic)) {
						if (serializedMember.GetCustomAttributes(typeof(UnityEngine.SerializeField), false).Length == 0) {
							continue;
						}
						JsonData serializedData = Serialize(serializedMember.GetValue(value));
						if (serializedData == null) {
							continue;
						}
						data["Value"][type.Name + ":" + serializedMember.Name] = serializedData;
					}
					type = type.BaseType;
				}
			}

			return data;
		}

		public static void Load(JsonData data, ref object target) {
			Type type = Type.GetType(data["__Type"].ToString());
			if (!target.GetType().IsAssignableFrom(type)) {
				throw new Exception();
			}
			if (type.IsPrimitive) {
				target = Convert.ChangeType(data, type);
			}
			JsonData serialized = data["Value"];
			if (type == typeof(FlowChannel) || type.IsSubclassOf(typeof(FlowChannel))) {
				(target as FlowChannel).LoadFromJson(serialized);
			}
			foreach(string name in serialized.GetNames()) {
				string[] names = name.Split(':');
				Type current = Type.GetType(names[0]);
				FieldInfo field = current.GetField(names[1]);
				field.SetValue(target, Deserialize(serialized[name]));
			}
		}
		
		public static object Deserialize(JsonData data) {
			Type type = Type.GetType(data["__Type"].ToString());
			object obj = type.GetConstructor(new Type[0]).Invoke(new object[0]);
			Load(data, ref obj);
			return obj;
		}

		public static T StringToEnum<T>(string value) {
			return (T)Enum.Parse(typeof(T), value);
		}
	}
}
