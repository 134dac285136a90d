/*
 * Holds a queue of LocationState steps bound to one location. Each Add* method enqueues one state
 * type built with this channel's Location, and the shorter overloads fill defaults: a black fade,
 * empty audio or subtitles, interface shown on finish, and neither standalone nor input blocking.
 * Rewind removes finished states from the front. LoadFromJson replaces the queue from a JSON
 * array, and SaveToJson rewinds before writing the remaining states.
 */
using System;
using FlatFramework;
using HOGFramework;
using HOGFramework.model;
using HOGFramework.model.entity;
using HOGFramework.model.location.objective;
using LitJson;
using UnityEngine;

public class FlowChannel : StateQueue<LocationState>
{
	public FlowChannel(HOGFramework.model.Location location)
	{
		this.Location = location;
	}

	public HOGFramework.model.Location Location
	{
		get;
		private set;
	}

	/// <summary>
	/// Counts states of type T in a row from the start of the queue and stops at the first other
	/// type. Example: [PlayAnimation, PlayAnimation, Script, PlayAnimation] gives 2 for
	/// PlayAnimationState.
	/// </summary>
	public int StatesInARow<T>() where T : LocationState
	{
		int result = 0;
		foreach (var state in queue)
		{
			if (state is T) result++;
			else break;
		}
		return result;
	}

	// Low-level things

	public void AddRemoteLocAnimation(Location location, string animationId)
	{
		Enqueue(new RemotePlayAnimationState(location, animationId));
	}

	public void AddLocAnimation(string animationId, bool standalone, bool blockMouseInput)
	{
		Enqueue(new PlayAnimationState(Location, animationId, standalone, blockMouseInput));
	}

	public void AddLocAnimation(string animationId)
	{
		AddLocAnimation(animationId, false, false);
	}

	public void AddMethodCall(string methodName, params object[] list)
	{
		Enqueue(new ScriptState(Location, methodName, list));
	}

	public void AddEntityShowing(string entityId, bool activateAppearence, bool activatePerformance)
	{
		// The entity is looked up by id when the state is queued, not when it runs.
		Enqueue(new ShowEntityState(Location, Location.Entities[entityId], activateAppearence, activatePerformance));
	}

	public void AddEntityDisablingOnExit(Entity entity)
	{
		Enqueue(new DisableEntityOnExitState(Location, entity));
	}

	public void AddEntityShowing(string entityId, bool activateAppearence)
	{
		AddEntityShowing(entityId, activateAppearence, false);
	}

	public void AddExitCloseUp(Location goToLocation, Color fadeColor)
	{
		Enqueue(new ExitCloseUpState(Location, goToLocation, fadeColor));
	}

	public void AddExitCloseUp(Location goToLocation)
	{
		Enqueue(new ExitCloseUpState(Location, goToLocation, Color.black));
	}

	public void AddPickUp(Entity entity, PickUpMode pickUpMode)
	{
		Enqueue(new PickUpEntityState(Location, entity, pickUpMode));
	}

	public void AddPlayerSpeech(string speech)
	{
		Enqueue(new PlayerSpeechState(Location, speech));
	}

	public void AddCharacterSpeech(string avatarName, string text, string voiceoverUrl)
	{
		Enqueue(new CharacterDialogState(Location, avatarName, text, voiceoverUrl));
	}

	public void AddCharacterDisappear(Entity characterEntity)
	{
		Enqueue(new CharacterDisappearState(Location, characterEntity));
	}

	public void AddCutscene(string cutsceneUrl, string audioUrl, string subtitlesURL, bool showInterfaceOnFinish, bool showSkip, string levelToLoad, string waitTimer)
	{
		Enqueue(new ShowCutsceneState(Location, cutsceneUrl, audioUrl, subtitlesURL, showInterfaceOnFinish, showSkip, levelToLoad, waitTimer));
	}

	public void AddCutscene(string cutsceneUrl, string audioUrl, string subtitlesURL, bool showInterfaceOnFinish)
	{
		Enqueue(new ShowCutsceneState(Location, cutsceneUrl, audioUrl, subtitlesURL, showInterfaceOnFinish));
	}

	public void AddCutscene(string cutsceneUrl, string audioUrl)
	{
		// Subtitles default to empty and the interface is shown again when the cutscene finishes.
		Enqueue(new ShowCutsceneState(Location, cutsceneUrl, audioUrl, string.Empty, true));
	}

	public void AddCutscene(string cutsceneUrl)
	{
		AddCutscene(cutsceneUrl, string.Empty);
	}

	public void AddGoToLocation(string locationId, Color fadeColor)
	{
		Enqueue(new GoToLocationState(Location, locationId, fadeColor));
	}

	public void AddGoToLocation(string locationId)
	{
		AddGoToLocation(locationId, Color.black);
	}

	public void AddShowJournal(string openAtEntry)
	{
		Enqueue(new ShowJournalState(Location, openAtEntry));
	}

	public void AddShowTalisman()
	{
		Enqueue(new ShowTalismanState(Location));
	}

	public void AddCompleteObjective(string objectiveID)
	{
		Enqueue(new CompleteObjectiveState(Location, objectiveID));
	}

	public void AddAddObjective(string objectiveID, string text)
	{
		Enqueue(new AddObjectiveState(Location, objectiveID, text));
	}

	// High-level things

	public void Rewind()
	{
		// Rewinds the front state if it has not finished. If that leaves it in NeedTeardown, it is
		// dequeued and torn down, and the loop moves on. The loop stops when the queue is empty or
		// the front state still is not ready for teardown.
		while (true)
		{
			if (IsEmpty()) break;

			if (Peek().Status == StateStatus.NeedSetup || Peek().Status == StateStatus.Running)
			{
				Peek().Rewind();
			}

			if (Peek().Status != StateStatus.NeedTeardown) break;

			Dequeue().Teardown();
		}
	}

	public void LoadFromJson(JsonData data)
	{
		// Existing states are discarded without teardown. Each array element is rebuilt through
		// LocationState.CreateFromJson.
		Clear();
		for (int i = 0; i < data.Count; i++)
		{
			Enqueue(LocationState.CreateFromJson(data[i], Location));
		}
	}

	public JsonData SaveToJson()
	{
		// Rewinding first drops finished states so they are not saved. States that return null
		// from SaveToJson are skipped.
		Rewind();

		var data = new JsonData(JsonType.Array);
		foreach (LocationState curState in queue)
		{
			JsonData stateData = curState.SaveToJson();
			if (stateData == null) continue;
			data.Add(stateData);
		}

		return data;
	}
}
