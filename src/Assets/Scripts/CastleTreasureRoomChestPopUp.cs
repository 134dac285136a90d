/*
 * Runs a seven-cell gem puzzle: red gems (1) may only move right and blue gems (-1) only left,
 * into the one empty cell (0), either one step or jumping over one gem. Every click goes through
 * ProcessClick, and SwapCircles keeps the state array and the Cell01–Cell07 graphics in step.
 * CheckState then calls Skip once the two sides have traded places, which marks the location
 * solved and returns to the treasure room.
 */
using System;
using UnityEngine;
using HOGFramework.model;

public class CastleTreasureRoomChestPopUp : PuzzleScript
{
	/// <summary>
	/// Cell contents: 1 is a red gem, -1 a blue gem and 0 the single empty cell. Reset replaces
	/// this array with the same start layout.
	/// </summary>
	private int[] circlesState = {1, 1, 1, 0, -1, -1, -1};

	public CastleTreasureRoomChestPopUp (Location location) : base(location)
	{
		Reset ();
	}
	
	/// <summary>
	/// Returns the first empty index, or 10 when no cell is empty. Every index is at least 4 away
	/// from 10, so ProcessClick then makes no move.
	/// </summary>
	private int GetFreeCell()
	{
		for (int i = 0; i < circlesState.Length; i++)
		{
			if (circlesState[i] == 0)
			{
				return i;
			}
		}
		return 10;
	}
	
	private void ProcessClick(int index)
	{
		if (circlesState[index] == 0)
		{
			return;
		}
		
		int freecell = GetFreeCell();
		// A gem moves only toward its own sign and at most two cells. From the start layout,
		// clicking index 2 (red) gives 3 - 2 = 1 with sign 1, so it slides into cell 3. Clicking
		// index 1 gives a distance of 2, so it jumps over cell 2.
		if ((Mathf.Abs(freecell - index) <= 2) && (Math.Sign(freecell - index) == circlesState[index]))
		{
			SwapCircles(freecell, index);
		}
		
		CheckState();
	}
	
	private void InitPuzzle()
	{
		for (int i = 0; i < circlesState.Length; i++)
		{
			Entity entity = Location.Entities[String.Format("Cell{0:00}", i + 1)];
			string graphicsurl = "";
			if (circlesState[i] == -1)
			{
				graphicsurl = "Game/CastleTreasureRoomChestPopUp/GemBlue.png";
			}
			else if (circlesState[i] == 1)
			{
				graphicsurl = "Game/CastleTreasureRoomChestPopUp/GemRed.png";
			}
			
			entity.LocationAppearence.GraphicsURL = graphicsurl;
		}
	}
	
	private void CheckState()
	{
		int[] answer = {-1, -1, -1, 0, 1, 1, 1};
		
		bool correct = true;
		for (int i = 0; i < circlesState.Length; i++)
		{
			correct &= circlesState[i] == answer[i];
		}
		if (correct)
		{
			Skip();
		}
	}
	
	private void SwapCircles(int a, int b)
	{
		int ia = circlesState[a];
		circlesState[a] = circlesState[b];
		circlesState[b] = ia;
		
		Entity ea = Location.Entities[String.Format("Cell{0:00}", a + 1)];
		Entity eb = Location.Entities[String.Format("Cell{0:00}", b + 1)];
		
		string sa = ea.LocationAppearence.GraphicsURL;
		ea.LocationAppearence.GraphicsURL = eb.LocationAppearence.GraphicsURL;
		eb.LocationAppearence.GraphicsURL = sa;
	}
	
	public override void Reset ()
	{
		circlesState = new int[]{1, 1, 1, 0, -1, -1, -1};
		InitPuzzle();
	}
	
	public override void Skip ()
	{
		base.Skip ();
		Location.MetaProperties["PuzzleState"] = "1";
		Close();
		ScenarioVC.Instance.Action(new HOGFramework.model.scenario.action.EnterLocation(Player.currentPlayer.Locations["CastleTreasureRoom"]));
	}
	
	public override Hint Hint ()
	{
		return new Hint("$A locked treasure chest! Looks like I need to swap the gems from one side to the other$");
	}
	
	public void Cell01_MouseDown()
	{
		ProcessClick(0);
	}
	
	public void Cell02_MouseDown()
	{
		ProcessClick(1);
	}
	
	public void Cell03_MouseDown()
	{
		ProcessClick(2);
	}
	
	public void Cell04_MouseDown()
	{
		ProcessClick(3);
	}
	
	public void Cell05_MouseDown()
	{
		ProcessClick(4);
	}
	
	public void Cell06_MouseDown()
	{
		ProcessClick(5);
	}
	
	public void Cell07_MouseDown()
	{
		ProcessClick(6);
	}
	
	public override void LoadFromJson (LitJson.JsonData data)
	{
		base.LoadFromJson (data);
		if (data.Exists("CirclesState"))
		{
			for (int i = 0; i < circlesState.Length; i++)
			{
				// SaveToJson writes the values as strings, so each one is turned back into an int
				// through ToString and Convert. The existing array is overwritten in place.
				circlesState[i] = Convert.ToInt32(data["CirclesState"][i].ToString());
			}
		}
		else
		{
			Reset();
		}
	}
	
	public override LitJson.JsonData SaveToJson ()
	{
		LitJson.JsonData data = base.SaveToJson ();
		LitJson.JsonData array = new LitJson.JsonData(LitJson.JsonType.Array);
		data["CirclesState"] = array;
		for (int i = 0; i < circlesState.Length; i++)
		{
			array.Add(circlesState[i].ToString());
		}
		return data;
	}
}
