/*
 * Runs a puzzle of five clickable skulls, each cycling through four facing states that are shown
 * by swapping its graphic. A SkullInfo per skull holds its current and target state and the Ray
 * entities it lights. After every click the whole set is re-checked and each skull's beams fade in
 * or out, with mouse input blocked on the main channel around those animations. Once every skull
 * passes, the skulls stop taking clicks and the DoorOpen animation is queued. Checks run only
 * while Ray05 is visible.
 */
using HOGFramework.model;
using HOGFramework.model.scenario.reaction;
using UnityEngine;

public class LairCave01 : LocationScript
{
	
	#region SkullInfo class

	public class SkullInfo
	{
		#region Fields

		private LairCave01 parent;

		public int currentState;
		public int correctState;
		public int[] condition;
		public int[] beams;
		#endregion

		public SkullInfo(LairCave01 parent, int state,int[] condition, int[] beams)
		{
			this.parent = parent;
			// Every skull starts in state 2, whatever its target.
			currentState = 2;
			correctState = state;
			this.condition = condition;
			this.beams = beams;
		}

		public bool CheckCondition()
		{
			bool result = currentState == correctState;

			if(result)
			{
				// Only condition.Length is read: a skull with n entries also requires skulls 0 to
				// n-1 to be in their target states. With the table below, each skull therefore
				// depends on all the skulls before it.
				for(int i=0; i<condition.Length; i++)
				{
					result &= parent.skulls[i].currentState == parent.skulls[i].correctState;
				}
			}

			return result;
		}

		public void ShowBeams()
		{
			for(int i =0; i < beams.Length; i++)
			{
				Entity beam = parent.Location.Entities[string.Format("Ray{0:00}", beams[i])];
				// Only hidden beams get an appear animation, so repeated checks do not replay it.
				if(!beam.LocationAppearence.Enabled)
				{
					parent.MainChannel.Enqueue(new CharacterAnimationState(parent.Location, beam, CharacterAnimationType.AppearFast));
				}
			}
		}

		public void HideBeams()
		{
			for(int i =0; i < beams.Length; i++)
			{
				Entity beam = parent.Location.Entities[string.Format("Ray{0:00}", beams[i])];
				if(beam.LocationAppearence.Enabled)
				{
					parent.MainChannel.Enqueue(new CharacterAnimationState(parent.Location, beam, CharacterAnimationType.DisappearFast));
				}
			}
		}
	}
	#endregion

	#region Fields

	public SkullInfo[] skulls;
	#endregion

	public LairCave01 (HOGFramework.model.Location location) : base(location)
	{
		// The target states are 1, 3, 2, 4 and 3; the numbers in each beams array are Ray entity
		// numbers.
		skulls = new SkullInfo[]{
			new SkullInfo(this, 1, new int[]{}, new int[]{9, 13, 6}),
			new SkullInfo(this, 3, new int[]{1}, new int[]{3, 7}),
			new SkullInfo(this, 2, new int[]{1, 3}, new int[]{8, 1, 10}),
			new SkullInfo(this, 4, new int[]{1, 3, 2}, new int[]{2, 4, 11}),
			new SkullInfo(this, 3, new int[]{1, 3, 2, 4}, new int[]{12})
		};
		Reset();
	}

	public override void Activate ()
	{
		base.Activate ();

		if (!Location.Entities["ToInnerSanctum"].LocationAppearence.Enabled) {
			// Restores beam visibility for the current skull states unless the way to the inner
			// sanctum is already shown.
			CheckSkullStateAndShowBeams();
		}


	}

	/// <summary>
	/// Only refreshes the graphics from the current states; it changes no state.
	/// </summary>
	public void Reset()
	{
		for(int i = 0; i < skulls.Length; i++)
		{
			UpdateSkullState(i);
		}
	}

	public override Hint Hint ()
	{
		if (GetEntity("Ray05").LocationAppearence.Enabled && GetEntity("Skull05").LocationAppearence.Enabled && !GetEntity("ToInnerSanctum").LocationAppearence.Enabled) {
			return new Hint("These skulls need to be rotated to the correct position. Where have I seen this before?");
		}
		return base.Hint ();
	}

	public void BlockInput()
	{
		GameController.Instance.BlockMouseInput = true;
	}
	public void UnblockInput()
	{
		GameController.Instance.BlockMouseInput = false;
	}

	private void RotateSkull(int index)
	{
		// Cycles 1, 2, 3, 4 and back to 1; for example, 4 % 4 + 1 = 1.
		skulls[index].currentState = skulls[index].currentState%4 + 1;
		UpdateSkullState(index);
		CheckSkullStateAndShowBeams();
	}

	private void CheckSkullStateAndShowBeams()
	{
		// While Ray05 is hidden no checking happens; Ray05 is in no skull's beam list.
		if (!Location.Entities["Ray05"].LocationAppearence.Enabled
			)
			return;
		bool isComplete = true;
		// Block and unblock are queued on the main channel around the beam animations, so input
		// stays blocked until the channel reaches UnblockInput.
		MainChannel.AddMethodCall("BlockInput");
		for(int i = 0; i < skulls.Length; i++)
		{
			if(skulls[i].CheckCondition())
			{
				skulls[i].ShowBeams();
			}else {
				skulls[i].HideBeams();
				isComplete = false;
			}
		}
		MainChannel.AddMethodCall("UnblockInput");

		if (isComplete) 
		{
			for(int i = 1; i < 6; i++)
			{
				// Solved skulls stop responding to clicks before the door animation plays.
				Location.Entities[string.Format("Skull{0:00}", i)].LocationAppearence.Performance.Enabled = false;
			}

			MainChannel.AddLocAnimation("DoorOpen");
		}
	}

	private void UpdateSkullState(int index)
	{
		// The graphic is chosen by state, not by skull; for example, state 3 shows Skull03.png for
		// any skull.
		Location.Entities[string.Format("Skull{0:00}", index+1)].LocationAppearence.GraphicsURL = string.Format("Game/LairCave01/Skull{0:00}.png", skulls[index].currentState);
	}


	public void Skull01_MouseDown()
	{
		RotateSkull(0);
	}
	public void Skull02_MouseDown()
	{
		RotateSkull(1);
	}
	public void Skull03_MouseDown()
	{
		RotateSkull(2);
	}
	public void Skull04_MouseDown()
	{
		RotateSkull(3);
	}
	public void Skull05_MouseDown()
	{
		RotateSkull(4);
	}
}
