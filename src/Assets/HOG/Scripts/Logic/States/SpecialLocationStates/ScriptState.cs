/*
 * Calls a public method on the current location's script by name through reflection, passing
 * stored arguments. The arguments are saved to JSON as type-tagged values and rebuilt on load.
 * Only string, int, float and bool survive a save and reload.
 */
using System;
using System.Reflection;
using HOGFramework;
using HOGFramework.model;
using LitJson;
using System.Collections.Generic;

public class ScriptState : LocationState
{
    public ScriptState(Location location)
        : base(location)
    {

    }

    /// <summary>
    /// The argument count and types must match the target method's signature, or Invoke throws when
    /// Setup runs.
    /// </summary>
    public ScriptState(Location location, string methodName, params object[] list) : base(location)
    {
        MethodName = methodName;
        Params = list;
    }

    public string MethodName { get; private set; }

    public object[] Params { get; private set; }

    public override void Setup()
    {
        base.Setup();

        string[] splitMethodName = MethodName.Split('.');
        LocationScript scriptObject;

        // A plain name such as "OpenDoor" is looked up on the location script. A dotted name
        // throws.
        if (splitMethodName.Length == 1)
        {
            scriptObject = LocationVC.Location.LocationScript;
        }
        else
        {
            throw new NotImplementedException("Not implemented yet");
        }

        // GetMethod searches the script's runtime type for a public method with that name. It
        // matches by name only, so overloaded names are ambiguous.
        MethodInfo mi = scriptObject.GetType().GetMethod(splitMethodName[0]);
        mi.Invoke(scriptObject, Params);

        Status = StateStatus.NeedTeardown;
    }

    public override void LoadFromJson(JsonData data)
    {
        base.LoadFromJson(data);
        MethodName = data["MethodName"].ToString();
        List<object> arrayOfParams = new List<object>();

        // Each entry must have a Type tag and a Value. For example, {"Type":"Integer","Value":3}
        // adds a boxed int 3. An unknown tag throws.
        for (int i = 0; i < data["Params"].Count; i++)
        {
            JsonData param = data["Params"][i];
            string dataType = param["Type"].ToString();
            switch (dataType)
            {
                case "String": arrayOfParams.Add(param["Value"].ToString()); break;
                case "Integer": arrayOfParams.Add(param["Value"].AsInt32()); break;
                case "Float": arrayOfParams.Add(param["Value"].AsSingle()); break;
                case "Boolean": arrayOfParams.Add(param["Value"].AsBool()); break;
                default: throw new Exception();
            }
        }
        Params = arrayOfParams.ToArray();
    }

    public override JsonData SaveToJson()
    {
        JsonData json = base.SaveToJson();
        json["MethodName"] = MethodName;
        json["Params"] = new JsonData(JsonType.Array);

        foreach (object param in Params)
        {
            JsonData jsonParam = new JsonData();
            // Types are compared exactly, so a double or long argument throws rather than being
            // saved as Float or Integer.
            Type t = param.GetType();
            if (t == typeof(string))
            {
                jsonParam["Type"] = "String";
                jsonParam["Value"] = (string)param;
            }
            else if (t == typeof(int))
            {
                jsonParam["Type"] = "Integer";
                jsonParam["Value"] = (int)param;
            }
            else if (t == typeof(float))
            {
                jsonParam["Type"] = "Float";
                jsonParam["Value"] = (float)param;
            }
            else if (t == typeof(bool))
            {
                jsonParam["Type"] = "Boolean";
                jsonParam["Value"] = (bool)param;
            }
            else
            {
                throw new Exception();
            }
            // Entries keep the order of Params, so LoadFromJson rebuilds the same argument order.
            json["Params"].Add(jsonParam);
        }

        return json;
    }
}
