/*
 * Runs the cave's cannonball scale puzzle. Once ballPlaced is true, the player drops up to three
 * of eight balls into a tray, where Ball0N weighs 2^(N-1), and RaiseChest compares the total with
 * 21. A wrong total queues a light or heavy animation and then ResetBalls, which empties the tray
 * and re-enables the balls. The right total runs FinishBallsActivity, which queues the chest
 * animation, cutscene, speech and exit changes on MainChannel. ballNumbers and ballPlaced are
 * saved and restored as JSON.
 */
using System;
using System.Collections.Generic;
using HOGFramework.Constants;
using HOGFramework.model;

public class CaveInterior : LocationScript
{
	/// <summary>
	/// Holds zero-based ball indices in tray order. Its count, at most 3, picks the next BallPlace
	/// slot.
	/// </summary>
	public List<int> ballNumbers;
	public bool ballPlaced;
    
	public CaveInterior (Location location) : base(location)
	{
		ballNumbers = new List<int>();
	}
	
	private void ShowTextAboutBall()
	{
		GameController.Instance.ShowTextHint("One of the cannon balls is missing - 8lb one if I'm not mistaken.");
	}
	
	private void PlaceBall(Entity ballEntity)
	{
		if (!ballPlaced)
		{
			ShowTextAboutBall();
			return;
		}
		
		if (ballNumbers.Count >= 3)
		{
			GameController.Instance.ShowTextHint("I can't add another one before removing what is already in the tray.");
			return;
		}
		
		// BoxArea stops responding once any ball is in the tray; ResetBalls turns it back on.
		Location.Entities["BoxArea"].LocationAppearence.Performance.Enabled = false;
		ballEntity.LocationAppearence.Enabled = false;
		
		string ballName = ballEntity.ID;
		// The last two digits of the ID give a zero-based index, e.g. Ball05 -> 4.
		int ballNumber = Convert.ToInt32(ballName.Substring(ballName.Length - 2, 2)) - 1;
		ballNumbers.Add(ballNumber);
		
		// Count is read after Add, so the first ball fills BallPlace01 and the third fills
		// BallPlace03.
		LocationVC.Location.Entities[string.Format("BallPlace{0:00}", ballNumbers.Count)].LocationAppearence.GraphicsURL = ballEntity.LocationAppearence.GraphicsURL;
		LocationVC.Location.Entities[string.Format("BallPlace{0:00}", ballNumbers.Count)].LocationAppearence.Performance.Enabled = true;
	}
	
	private void CheckBalls()
	{
		if (ballNumbers.Count < 3)
		{
			return;
		}
		
		int weight = 0;
		foreach (var number in ballNumbers)
		{
			weight += 1 << number;
		}
		if (weight == 21)
		{
			FinishBallsActivity();
		}
		else
		{
			ResetBalls();
		}
	}
	
	private void FinishBallsActivity()
	{
		for (int i = 1; i <= 3; i++)
		{
			LocationVC.Location.Entities[string.Format("BallPlace{0:00}", i)].LocationAppearence.Performance.Enabled = false;
		}
		for (int i = 1; i <= 8; i++)
		{
			LocationVC.Location.Entities[string.Format("Ball{0:00}", i)].LocationAppearence.Performance.Enabled = false;
		}
		
		Location.LocationScript.MainChannel.Enqueue(new SetEntityModeState(
			Location, Location.Entities["ToBeachArea"], false, false));
		// Whether ToFloorPuzzle was active is captured now, so the queued steps below can restore
		// it after the cutscene.
		bool needEnableFloorPuzzleArea = Location.Entities["ToFloorPuzzle"].LocationPerformanceEnabled;
		Location.LocationScript.MainChannel.Enqueue(new SetEntityModeState(
			Location, Location.Entities["ToFloorPuzzle"], false, false));
		
		Location.LocationScript.MainChannel.AddLocAnimation("RaiseChest");
		Location.LocationScript.MainChannel.Enqueue(new SetSoundsState(Location, "", ""));
		Location.LocationScript.MainChannel.AddCutscene("Game/CaveInterior/animation/ThreatCutscene_final_?.ogv",
		                                                "Game/CaveInterior/animation/ThreatCutscene.ogg",
		                                                "Game/CaveInterior/animation/ThreatCutscene_final.srt",
		                                                true);
		
		Location.LocationScript.MainChannel.Enqueue(new SetSoundsState(Location, "Game/CaveInterior/Sounds/27_island_cave.ogg", ""));
		Location.LocationScript.MainChannel.AddPlayerSpeech("$Was that the Beast? I'm unsure whether that was a warning... Or a threat.$");
		// Unlike the queued steps, this objective update runs immediately and only once.
		// ResetBalls holds the same guard, so whichever runs first records FirstRaise.
		if (!Location.MetaProperties.ContainsKey("FirstRaise"))
		{
			Location.MetaProperties["FirstRaise"] = "1";
			HOGFramework.model.Player.currentPlayer.CompleteObjective("LookAtContraption");
			HOGFramework.model.Player.currentPlayer.AddNewObjective("GetTheCylinder", "$I need to see what is inside the chest.$");
		}
		
		Location.LocationScript.MainChannel.Enqueue(new SetEntityModeState(
			Location, Location.Entities["ToBeachArea"], true, true));
		Location.LocationScript.MainChannel.Enqueue(new SetEntityModeState(
			Location, Location.Entities["ToFloorPuzzle"], needEnableFloorPuzzleArea, needEnableFloorPuzzleArea));
		Location.LocationScript.MainChannel.Enqueue(new AddJournalEntryState(Location, "Entry02", false));
	}
	
	/// <summary>
	/// RaiseChest also queues this method by name through AddMethodCall, so renaming it breaks
	/// those calls. Besides clearing the tray, it disables Blocker and enables Lever and BoxArea.
	/// </summary>
	public void ResetBalls()
	{
		AudioManager.Instance.PlaySound("Game/CaveInterior/Sounds/203_TakeCannonballFromBasket.ogg", Sound.Volume.Full, Sound.Pan.Center, null);
		ballNumbers.Clear();
		for (int i = 1; i <= 8; i++)
		{
			LocationVC.Location.Entities[string.Format("Ball{0:00}", i)].LocationAppearence.Enabled = true;
			LocationVC.Location.Entities[string.Format("Ball{0:00}", i)].LocationAppearence.Performance.Enabled = true;
		}
		for (int i = 1; i <= 3; i++)
		{
			LocationVC.Location.Entities[string.Format("BallPlace{0:00}", i)].LocationAppearence.GraphicsURL = null;
			LocationVC.Location.Entities[string.Format("BallPlace{0:00}", i)].LocationAppearence.Performance.Enabled = false;
		}
		if (!Location.MetaProperties.ContainsKey("FirstRaise"))
		{
			Location.MetaProperties["FirstRaise"] = "1";
			HOGFramework.model.Player.currentPlayer.CompleteObjective("LookAtContraption");
			HOGFramework.model.Player.currentPlayer.AddNewObjective("GetTheCylinder", "$I should examine the contents of the chest.$");
		}
		Location.Entities["Blocker"].LocationAppearence.Performance.Enabled = false;
		Location.Entities["Blocker"].LocationAppearence.Enabled = false;
		Location.Entities["Lever"].LocationAppearence.Performance.Enabled = true;
		Location.Entities["BoxArea"].LocationAppearence.Performance.Enabled = true;
	}
	
	public void RaiseChest()
	{
		// With fewer than three balls, the player is told so and the tray is reset after the
		// queued speech.
		if (ballNumbers.Count < 3)
		{
			Location.LocationScript.MainChannel.AddPlayerSpeech("$I should use a combination of 3 balls.$");
			Location.LocationScript.MainChannel.AddMethodCall("ResetBalls");
			return;
		}
		
		Location.Entities["ChestArea"].LocationAppearence.Performance.Enabled = false;
		Location.Entities["ChestArea"].LocationAppearence.Enabled = false;
		
		int weight = 0;
		// Each index n adds 1 << n, so the balls weigh 1, 2, 4 … 128. The target 21 = 1 + 4 + 16
		// is reachable only with Ball01, Ball03 and Ball05. For example, Ball01 + Ball02 + Ball03
		// = 7 is too light, and any set with Ball08 (128) is too heavy.
		foreach (var number in ballNumbers)
		{
			weight += 1 << number;
		}
		
		// The balls stop responding while the chest result plays out; ResetBalls re-enables them.
		for (int i = 1; i <= 8; i++)
		{
			LocationVC.Location.Entities[string.Format("Ball{0:00}", i)].LocationAppearence.Performance.Enabled = false;
		}
		
		if (weight < 21)
		{
			Location.LocationScript.MainChannel.AddLocAnimation("RaiseChestLight");
			Location.LocationScript.MainChannel.AddPlayerSpeech("$This combination of 3 balls is to light.$");
			Location.LocationScript.MainChannel.AddMethodCall("ResetBalls");
		}
		else if (weight > 21)
		{
			Location.LocationScript.MainChannel.AddLocAnimation("RaiseChestHeavy");
			Location.LocationScript.MainChannel.AddPlayerSpeech("$This combination of balls is too heavy.$");
			Location.LocationScript.MainChannel.AddMethodCall("ResetBalls");
		}
		else
		{
			FinishBallsActivity();
		}
	}
	
	public override void Activate ()
	{
		if (!Location.IsVisited)
		{
			// Cue music plays only on the first visit, before base.Activate runs.
			AudioManager.Instance.PlayCueMusic("Music/cue_waiting.ogg", Sound.Volume.Full);	
		}
		
		base.Activate ();
	}
	
	public override void LoadFromJson (LitJson.JsonData data)
	{
		base.LoadFromJson (data);
		ballPlaced = data.AsBool("BallPlaced", false);
		ballNumbers.Clear();
		// Rebuilds the tray list from the saved Balls array of zero-based indices.
		for (int i = 0; i < data["Balls"].Count; i++)
		{
			ballNumbers.Add(data["Balls"][i].AsInt32());
		}
	}
	
	public override LitJson.JsonData SaveToJson ()
	{
		LitJson.JsonData result = base.SaveToJson ();
		LitJson.JsonData array = new LitJson.JsonData(LitJson.JsonType.Array);
		foreach (var number in ballNumbers)
		{
			array.Add(number);
		}
		result["Balls"] = array;
		result["BallPlaced"] = ballPlaced;
		return result;
	}

	public override Hint Hint ()
	{
		if (ballPlaced && GetEntity("Lever").LocationPerformanceEnabled)
		{
			// While the lever is active, a tray without exactly three balls gets a hint at
			// position (188, 320); with three balls the hint points at the lever.
			if (ballNumbers.Count != 3)
			{
				return new Hint("$To solve this puzzle I need to use a combination of three specific canonballs...$",
				                new Hint.VectorPosition(new UnityEngine.Vector2(188f, 320f)));
			}
			else
			{
				return new Hint("$Use the lever$", new Hint.EntityPosition(GetEntity("Lever")));
			}
		}
		else
		{
			return base.Hint ();
		}
	}
	
	/// <summary>
	/// Clicking any tray slot empties the whole tray.
	/// </summary>
	public void BallPlace01_MouseDown()
	{
		ResetBalls();
	}
	
	public void BallPlace02_MouseDown()
	{
		ResetBalls();
	}
	
	public void BallPlace03_MouseDown()
	{
		ResetBalls();
	}
	
	public void Ball01_MouseDown()
	{
		PlaceBall(LocationVC.Location.Entities["Ball01"]);
	}
	
	public void Ball02_MouseDown()
	{
		PlaceBall(LocationVC.Location.Entities["Ball02"]);
	}
	
	public void Ball03_MouseDown()
	{
		PlaceBall(LocationVC.Location.Entities["Ball03"]);
	}
	
	public void Ball04_MouseDown()
	{
		PlaceBall(LocationVC.Location.Entities["Ball04"]);
	}
	
	public void Ball05_MouseDown()
	{
		PlaceBall(LocationVC.Location.Entities["Ball05"]);
	}
	
	public void Ball06_MouseDown()
	{
		PlaceBall(LocationVC.Location.Entities["Ball06"]);
	}
	
	public void Ball07_MouseDown()
	{
		PlaceBall(LocationVC.Location.Entities["Ball07"]);
	}
	
	public void Ball08_MouseDown()
	{
		PlaceBall(LocationVC.Location.Entities["Ball08"]);
	}
}
