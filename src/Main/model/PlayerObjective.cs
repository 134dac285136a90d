using System;
using LitJson;

namespace HOGFramework.model
{
	/// <summary>
	/// Player's mission.
	/// </summary>
	public class PlayerObjective
	{
		/// <summary>
		/// All possible states a mission can be in
		/// </summary>
		public enum ObjectiveState
		{
			New,// New mission just created and not completed yet
			Completed,// Mission completed but not yet checked by Outer Voice yet (He not prompted that this mission is completed already)
			CompletedWatched,// Mission completed and already checked by Outer Voice (he already prompts that it's complete) Look, the Outer Voice says that objective complete!
		}

		/// <summary>
		/// ID is used as UID of a mission to mark any mission as completed in the code without any need to type long pharases which in fact
		/// can be changed in the config
		/// </summary>
		public string ID;
		/// <summary>
		/// String representation of a mission. Not localized. Localization can be provided my ID, now this will be main string. This also saved into the profile files as plain text.
		/// </summary>
		public string Text;
		/// <summary>
		/// Mission state
		/// </summary>
		public ObjectiveState State;
		public PlayerObjective()
		{
		}
		/// <summary>
		/// Saves the internal state of this instance.
		/// </summary>
		/// <returns>JSON representation of internal state</returns>
		public JsonData SaveToJson()
		{
			JsonData data = new JsonData(JsonType.Object);
			// Stored as the enum's integer, so 0 is New and 1 is Completed. Reordering the enum
			// changes the meaning of existing saves.
			data["State"] = (int)State;
			data["ID"] = ID;
			data["Text"] = Text;
			return data;
		}

		public void LoadFromJson(JsonData data)
		{
			// Any stored value other than 0 or 1 loads as CompletedWatched.
			if (data["State"].AsInt32() == 0)
			{
				State = ObjectiveState.New;
			}
			else if (data["State"].AsInt32() == 1)
			{
				State = ObjectiveState.Completed;
			}
			else
			{
				State = ObjectiveState.CompletedWatched;
			}
			ID = data["ID"].ToString();
			Text = data["Text"].ToString();
		}
	}
}
