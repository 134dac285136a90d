/*
 * A flow state that plays a named animation on its location's view. Setup starts the animation. A
 * standalone state finishes at once; otherwise Update waits until the animation stops or can no
 * longer be found. With BlockMouseInput, the game controller's mouse block is set in Setup and
 * cleared in Teardown. The one-argument constructor serves CreateFromJson, which then fills the
 * properties from JSON.
 */
using FlatFramework;
using HOGFramework;
using UnityEngine;

#region Low-level states

public class PlayAnimationState : LocationState
{
	public PlayAnimationState(HOGFramework.model.Location location)
		: base(location)
	{
	}

	public PlayAnimationState(HOGFramework.model.Location location, string animationId, bool standalone, bool blockMouseInput)
		: base(location)
	{
		AnimationID = animationId;
		Standalone = standalone;
		BlockMouseInput = blockMouseInput;
	}

	public bool BlockMouseInput { get; private set; }
	public bool Standalone { get; private set; }
	public string AnimationID { get; private set; }

	private FlatAnimation Animation
	{
		get
		{
			// Looked up anew on every access, so it becomes null once the view no longer reports
			// the animation as active.
			return LocationVC.GetActiveAnimation(AnimationID);
		}
	}

	public override void Setup()
	{
		base.Setup();
		LocationVC.PlayAnimation(AnimationID);
		if (Standalone)
		{
			// Standalone states ask for teardown right after starting, so the flow does not wait
			// for the animation.
			Status = StateStatus.NeedTeardown;
		}
		if (BlockMouseInput)
		{
			GameController.Instance.BlockMouseInput = true;
		}
	}

	public override void Teardown()
	{
		base.Teardown();
		if (BlockMouseInput)
		{
			GameController.Instance.BlockMouseInput = false;
		}
	}

	public override void Update()
	{
		base.Update();

		// A missing animation counts as finished even for a non-standalone state.
		if (Animation == null || (!Animation.IsPlaying && !Standalone))
		{
			Status = StateStatus.NeedTeardown;
		}
	}

	public override void LoadFromJson(LitJson.JsonData data)
	{
		base.LoadFromJson(data);
		AnimationID = data["AnimationID"].ToString();
		// Absent keys read as false.
		Standalone = data.AsBool("Standalone", false);
		BlockMouseInput = data.AsBool("BlockMouseInput", false);
	}

	public override LitJson.JsonData SaveToJson()
	{
		var data = base.SaveToJson();
		data["AnimationID"] = AnimationID;
		data["Standalone"] = Standalone;
		data["BlockMouseInput"] = BlockMouseInput;
		return data;
	}
}
#endregion
