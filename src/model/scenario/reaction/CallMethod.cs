/*
 * Defines a queueable reaction that calls a named method in a location, with a list of typed
 * arguments. In JSON each argument is an object with a "Type" tag (String, Integer, Float or
 * Boolean) and a "Value". LoadFromJson turns each one into a boxed string, int, float or bool, and
 * SaveToJson maps those runtime types back to the same tags. Any other tag or type raises an
 * Exception in either direction.
 */
using System;
using System.Linq;
using CustomCollections;
using HOGFramework.systems;
using LitJson;
using UnityEngine;

namespace HOGFramework.model.scenario.reaction {
    public class CallMethod : Queueable {

        public Location Location;
        public string Name;
        public object[] Params;

        public override void LoadFromJson(JsonData data, IImmutableDictionary<string, Location> locationResolver) {
            base.LoadFromJson(data, locationResolver);
            Location = locationResolver[data["Location"].ToString()];
            Name = data["Name"].ToString();

            // Arguments are gathered in order, so their positions in Params follow their positions
            // in the JSON array.
            List<object> values = new List<object>();
            // Without a "Params" key the loop is skipped, and Params ends up as an empty array
            // rather than null.
            if (data.Exists("Params")) {
                for (var i = 0; i < data["Params"].Count; ++i) {
                    var param = data["Params"][i];
                    // The tag is matched exactly and with case, so "string" or "Int" falls through
                    // to the exception.
                    switch(param["Type"].ToString()) {
                        case "String":
                            values.Add(param["Value"].ToString());
                            break;
                        case "Integer":
                            values.Add(param["Value"].AsInt32());
                            break;
                        case "Float":
                            values.Add(param["Value"].AsSingle());
                            break;
                        case "Boolean":
                            values.Add(param["Value"].AsBool());
                            break;
                        default:
                            throw new Exception();
                    }
                }
            }
            Params = values.ToArray();
        }

        public override JsonData SaveToJson() {
            JsonData data = base.SaveToJson();
            data["Location"] = Location.ID;
            data["Name"] = Name;

            data["Params"] = new JsonData(JsonType.Array);
            // SaveToJson always writes a "Params" array, even an empty one, and that array loads
            // back as an empty Params.
            foreach (var param in Params) {
                JsonData newParam = new JsonData();
                // The check compares exact runtime types, so a boxed double, long or other type
                // reaches the exception even though it could convert. For example, 2.5 stored as a
                // double is rejected, while 2.5f is saved as "Float".
                var paramType = param.GetType();
                if (paramType == typeof(string)) {
                    newParam["Type"] = "String";
                    newParam["Value"] = (string)param;
                } else if (paramType == typeof(int)) {
                    newParam["Type"] = "Integer";
                    newParam["Value"] = (int)param;
                } else if (paramType == typeof(float)) {
                    newParam["Type"] = "Float";
                    newParam["Value"] = (float)param;
                } else if (paramType == typeof(bool)) {
                    newParam["Type"] = "Boolean";
                    newParam["Value"] = (bool)param;
                } else {
                    throw new Exception();
                }
                data["Params"].Add(newParam);
            }
            return data;
        }
    }
}
