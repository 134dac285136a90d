/*
 * Base class for flow states tied to a location. It holds the Location, resolves its LocationVC
 * from GameController on first use, and writes its type name and Status to JSON. CreateFromJson
 * rebuilds the matching subclass by reflection and then lets it read its own fields.
 */
using System;
using HOGFramework;
using HOGFramework.model;
using HOGFramework.model.entity;
using HOGFramework.model.location.objective;
using LitJson;
using UnityEngine;

public class LocationState : HOGFramework.State
{
	public LocationState(Location location)
	{
		Location = location;
	}

	public static LocationState CreateFromJson(JsonData data, HOGFramework.model.Location location)
	{
		// SaveToJson writes GetType().Name, so a round trip relies on Type.GetType finding the
		// type by that short name. It throws when the type is not found, and the next line rejects
		// any type that does not derive from LocationState.
		var t = Type.GetType(data["Type"].ToString(), true);
		if (!t.IsSubclassOf(typeof(LocationState))) throw new Exception();

		// Needs a public constructor that takes only a Location, as each subclass must provide.
		var state = (LocationState) t.GetConstructor(new Type[] {typeof (HOGFramework.model.Location)})
			.Invoke(new object[] {location});
		state.LoadFromJson(data);
		return state;
	}

	public HOGFramework.model.Location Location { get; private set; }
	private LocationVC locationVC;
	public LocationVC LocationVC
	{
		get
		{
			if (locationVC == null)
			{
				locationVC = GameController.Instance.GetLocationVC(Location);
			}

			return locationVC;
		}
	}

	/// <summary>
	/// Default does nothing. FlowChannel.Rewind calls it on a state that still needs setup or is
	/// running.
	/// </summary>
	public virtual void Rewind() { }

	public virtual void LoadFromJson(JsonData data)
	{
		// Enum.Parse throws on an unknown status name.
		Status = (StateStatus) Enum.Parse(typeof (StateStatus), data["Status"].ToString());
	}

	public virtual JsonData SaveToJson()
	{
		var data = new JsonData();
		data["Type"] = GetType().Name;
		data["Status"] = Status.ToString();
		return data;
	}
}
