/*
 * Runs an eight-button floor puzzle in which buttons Off1 to Off8 must be pressed in the fixed
 * order held in rightSequence. Each press goes through ClickButton, which appends the button's
 * digit to currSequence and compares it with the prefix of the same length. A mismatch clears
 * progress through ResetButtons, and a full match calls FinishPuzzle, which sets PuzzleState to
 * "2". The partial sequence is saved and restored through SaveToJson and LoadFromJson, and while
 * PuzzleState is "1" Hint points at the next expected button.
 */
using System;
using UnityEngine;
using FlatFramework;
using LitJson;
using HOGFramework.Constants;
using HOGFramework.model;
using HOGFramework.model.entity;

public class CaveInterior_EntranceFloorLogicPuzzle : PuzzleScript {
	/// <summary>
	/// The n-th character is the number of the n-th button to press; ClickButton reads it for
	/// prefix checks and Hint reads it for the next target.
	/// </summary>
	private const string rightSequence = "51824637";
	
	/// <summary>
	/// Digits of the buttons pressed so far; after ClickButton returns it is a prefix of
	/// rightSequence, because a mismatch empties it.
	/// </summary>
	private string currSequence = string.Empty;
	
	public CaveInterior_EntranceFloorLogicPuzzle(Location location) : base(location) {
		
	}
	
	/// <summary>
	/// Clears progress and sets all eight buttons back to their off image, except lastClicked,
	/// which gets the Wrong animation; Reset passes -1, which matches no button, so every button
	/// goes off.
	/// </summary>
	private void ResetButtons(int lastClicked) {
		currSequence = string.Empty;
		for(int i = 1; i < 9; i++) {
			var currEntity = GetEntity(string.Format("Off{0}", i));
			if(i == lastClicked) {
				currEntity.LocationAppearence.GraphicsURL = string.Format("Game/CaveInterior_EntranceFloorLogicPuzzle/Wrong{0}.ani", i);
			}
			else {
				currEntity.LocationAppearence.GraphicsURL = string.Format("Game/CaveInterior_EntranceFloorLogicPuzzle/off{0}.png", i);
			}
		}
	}
	
	/// <summary>
	/// Turns off clicking on all eight buttons and sets PuzzleState to "2", so Activate and Hint no
	/// longer treat the puzzle as open.
	/// </summary>
	private void FinishPuzzle() {
		for(int i = 1; i < 9; i++) {
			var currEntity = GetEntity(string.Format("Off{0}", i));
			currEntity.LocationAppearence.Performance.Enabled = false;
		}
		AudioManager.Instance.PlaySound(Sound.ItemReward);
		Location.MetaProperties["PuzzleState"] = "2";
		((PuzzleVC)this.LocationVC).DisablePuzzleUI();
		this.LocationVC.PlayAnimation("TopOpening");
	}
	
	private void ClickButton(Entity button) {
		// No press counts until PuzzlePiecePlaced has been set.
		if(!Location.MetaProperties.ContainsKey("PuzzlePiecePlaced")) {
			GameController.Instance.ShowTextHint("This slot is missing a button piece.");
			return;
		}
		// The button number is the last character of the entity ID, so "Off7" gives 7; this works
		// only for single-digit IDs.
		var btnNum = Convert.ToInt32(button.ID.Substring(button.ID.Length - 1, 1));
		// A button already in the sequence is ignored rather than treated as wrong.
		if(currSequence.Contains(btnNum.ToString())) {
			return;
		}
		currSequence += btnNum.ToString();
		// After 5 and 1, "51" matches the prefix "51"; pressing 3 next gives "513" against "518",
		// so ResetButtons(3) runs.
		if(rightSequence.Substring(0, currSequence.Length) != currSequence) {
			ResetButtons(btnNum);
		}
		else {
			button.LocationAppearence.GraphicsURL = string.Format("Game/CaveInterior_EntranceFloorLogicPuzzle/Pressed{0}.ani", btnNum);
			if(currSequence == rightSequence) {
				FinishPuzzle();
			}
		}
	}
	
	public override bool ShowPuzzleUIAutomatically() {
		return false;
	}
	
	public override void Activate() {
		base.Activate();
		// The puzzle UI is enabled on entry only when PuzzleState is "1", because
		// ShowPuzzleUIAutomatically returns false.
		if(Location.MetaProperties.ContainsKey("PuzzleState") && Location.MetaProperties["PuzzleState"] == "1") {
			((PuzzleVC)this.LocationVC).EnablePuzzleUI();
		}
	}
	
	public override void LoadFromJson(JsonData data) {
		base.LoadFromJson(data);
		currSequence = data.AsString("CurrSequence", string.Empty);
	}
	
	public override Hint Hint() {
		if(Location.MetaProperties.ContainsKey("PuzzleState") && Location.MetaProperties["PuzzleState"] == "1") {
			// The next button is the rightSequence character at index currSequence.Length; with
			// "518" entered it is '2', so the hint points at Off2.
			var btnNum = rightSequence.Substring(currSequence.Length, 1);
			var btnEntity = Location.Entities[string.Format("Off{0}", btnNum)];
			return new Hint("$Click here$", new Hint.EntityPosition(btnEntity));
		}
		return base.Hint();
	}
	
	public override void Reset() {
		base.Reset();
		ResetButtons(-1);
	}
	
	public override void Skip() {
		base.Skip();
		FinishPuzzle();
	}
	
	public override JsonData SaveToJson() {
		var res = base.SaveToJson();
		res["CurrSequence"] = currSequence;
		return res;
	}
	
	#region Input
	
	#region Buttons

	public void Off1_MouseDown() {
		ClickButton(GetEntity("Off1"));
	}

	public void Off2_MouseDown() {
		ClickButton(GetEntity("Off2"));
	}

	public void Off3_MouseDown() {
		ClickButton(GetEntity("Off3"));
	}

	public void Off4_MouseDown() {
		ClickButton(GetEntity("Off4"));
	}

	public void Off5_MouseDown() {
		ClickButton(GetEntity("Off5"));
	}

	public void Off6_MouseDown() {
		ClickButton(GetEntity("Off6"));
	}

	public void Off7_MouseDown() {
		ClickButton(GetEntity("Off7"));
	}

	public void Off8_MouseDown() {
		ClickButton(GetEntity("Off8"));
	}

	#endregion

	public void ToInterior_MouseDown() {
		((PuzzleVC)this.LocationVC).DisablePuzzleUI();
	}

	#endregion
}
