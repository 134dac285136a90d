/*
 * Runs a rose-stem puzzle made of two chains, each four rows tall, rooted at columns 2 and 3; at
 * each row a chain steps west (-1), north (0) or east (1). Each segment is an entity named
 * Segment{row}{column}{W|N|E}, and chains[chain, row] holds the step taken at that row. Update
 * reads the chains from the enabled entities once the rose is placed. A click rotates one segment
 * and redraws every segment through UpdateSegmentEntities, and Check calls Skip when both chains
 * match the goal.
 */
using System;
using HOGFramework.model;
using System.Collections.Generic;
using HOGFramework.model.scenario;
using HOGFramework.model.scenario.reaction;

public class CastleUpperHallDoorPuzzle : PuzzleScript
{
	private readonly Dictionary<int, string> directionLetters;
	/// <summary>
	/// Stays null until Reset, LoadFromJson or Update (after the rose is placed) fills it.
	/// </summary>
	private int[,] chains;
	private bool puzzleFinished;

	public CastleUpperHallDoorPuzzle (Location location) : base(location)
	{
		directionLetters = new Dictionary<int, string>();
		directionLetters.Add(-1, "W");
		directionLetters.Add( 0, "N");
		directionLetters.Add( 1, "E");
	}
	
	private bool IsRosePlaced()
	{
		// The rose counts as placed once RoseArea is disabled; clicks, hints, Update and saving
		// all gate on this.
		return !Location.Entities["RoseArea"].LocationAppearence.Enabled;
	}
	
	/// <summary>
	/// Rebuilds the chains from the scene by walking each one up from its root column. At every row
	/// exactly one segment entity starting at the current column must be enabled; if none or more
	/// than one is, it throws.
	/// </summary>
	private int[,] ObtainChains()
	{
		int[,] result = new int[2, 4];
		
		for (int i = 0; i < 2; i++)
		{
			int prevX = 2 + i;
			for (int y = 0; y <= 3; y++)
			{
				bool segmentAtYMet = false;
				for (int vector = -1; vector <= 1; vector++)
				{
					string id = string.Format("Segment{0}{1}{2}", y, prevX, directionLetters[vector]);
					if (!Location.Entities.ContainsKey(id))
					{
						continue;
					}
					
					if (Location.Entities[id].LocationAppearence.Enabled)
					{
						if (segmentAtYMet)
						{
							throw new Exception();
						}
						else
						{
							result[i, y] = vector;
							prevX += vector;
							segmentAtYMet = true;
						}
					}
				}
				
				if (!segmentAtYMet)
				{
					throw new Exception(string.Format("Chain {0} breaks at y = {1}", i, y));
				}
			}
		}
		
		return result;
	}
	
	/// <summary>
	/// Replays each chain's column walk to find which chain passes row y at column x with step d.
	/// Returns -1 when no chain does.
	/// </summary>
	private int GetChainNumber(int y, int x, int d)
	{
		for (int i = 0; i < 2; i++)
		{
			int prevX = 2 + i;
			for (int j = 0; j < 4; j++)
			{
				if (prevX == x && j == y && chains[i, j] == d)
				{
					return i;
				}
				prevX += chains[i, j];
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Enables only the segment entities lying on the two chains and disables every other Segment
	/// entity on the 4-by-6 grid. An ID with no matching entity is skipped without advancing the
	/// column.
	/// </summary>
	private void UpdateSegmentEntities()
	{
		List<string> validSegments = new List<string>();
		for (int i = 0; i < 2; i++)
		{
			int prevX = 2 + i;
			for (int y = 0; y < 4; y++)
			{
				string id = string.Format("Segment{0}{1}{2}", y, prevX, directionLetters[chains[i, y]]);
				if (!Location.Entities.ContainsKey(id))
				{
					continue;
				}
				
				validSegments.Add(id);
				prevX += chains[i, y];
			}
		}
		
		for (int y = 0; y < 4; y++)
		{
			for (int x = 0; x < 6; x++)
			{
				for (int vector = -1; vector <= 1; vector++)
				{
					string id = string.Format("Segment{0}{1}{2}", y, x, directionLetters[vector]);
					if (!Location.Entities.ContainsKey(id))
					{
						continue;
					}
					
					bool active = validSegments.Contains(id);
					Location.Entities[id].LocationAppearence.Enabled = active;
					Location.Entities[id].LocationAppearence.Performance.Enabled = active;
				}
			}
		}
	}
	
	private bool Check()
	{
		// Solved layout: chain 0 goes N, E, N, W from column 2 and chain 1 goes N, W, N, E from
		// column 3, so the two stems cross and each ends in its own root column.
		int[,] goal = {{0, 1, 0, -1}, {0, -1, 0, 1}};
		for (int i = 0; i < 2; i++)
		{
			for (int j = 0; j < 4; j++)
			{
				if (chains[i, j] != goal[i, j])
				{
					return false;
				}
			}
		}
		return true;
	}
	
	public override bool ShowPuzzleUIAutomatically ()
	{
		return false;
	}
	
	public override void Skip ()
	{
		// This is set before base.Skip so that Update stops enabling the puzzle UI.
		puzzleFinished = true;
		base.Skip ();
		
		ScenarioReactionVC.Invoke(new RemotePlayAnimation(Player.currentPlayer.Locations["CastleMainHallTop"], "DoorsOpen", true, Player.currentPlayer.Locations["CastleUpperHallDoorPuzzle"]));
		ScenarioReactionVC.Invoke(new SetEntityState(Player.currentPlayer.Locations["CastleMainHall"].Entities["UpHallDoors"], true, false, true, false));
		ScenarioReactionVC.Invoke(new ExitCloseUp(true));
	}
	
	public override void Reset ()
	{
		base.Reset ();
		chains = new int[,]{{-1, 0, -1, 1}, {0, -1, 0, 0}};
		UpdateSegmentEntities();
	}
	
	public override void Close ()
	{
		base.Close ();
		ScenarioReactionVC.Invoke(new ExitCloseUp());
	}
	
	public override Hint Hint ()
	{
		if (!IsRosePlaced())
		{
			return base.Hint();
		}
		
		return new Hint("$The stems of these roses can be moved to make a pattern. Have I seen this pattern somewhere before?$");
	}
	
	public override void Activate ()
	{
		base.Activate ();
	}
	
	public override bool EntityMouseDown (Entity entity)
	{
		if (!IsRosePlaced())
		{
			return base.EntityMouseDown (entity);
		}
		
		if (!entity.ID.StartsWith("Segment"))
		{
			return base.EntityMouseDown (entity);
		}
		
		int pieceY = Convert.ToInt32(entity.ID.Substring(7, 1));
		int rootX = Convert.ToInt32(entity.ID.Substring(8, 1));
		string pieceDirection = entity.ID.Substring(9, 1);
		int pieceVectorX = -2;
		for (int i = -1; i <= 1; i++)
		{
			if (directionLetters[i] == pieceDirection)
			{
				pieceVectorX = i;
				break;
			}
		}
		if (pieceVectorX == -2)
		{
			throw new Exception();
		}
		
		int chainNumber = GetChainNumber (pieceY, rootX, pieceVectorX);
		if (chainNumber < 0) {
			UnityEngine.Debug.LogError("Chain < 0?!");
			return base.EntityMouseDown(entity);
		}
		
		for (int rotation = 1; rotation <= 2; rotation++)
		{
			// Cycles W -> N -> E -> W: rotation 1 gives the next step and rotation 2 the one after
			// it. For W (-1): (1 - 1 + 1) % 3 - 1 = 0 (N), then (1 - 1 + 2) % 3 - 1 = 1 (E).
			int pieceNewVector = (((1 + pieceVectorX + rotation) % 3) - 1);
			
			string newEntity = string.Format("Segment{0}{1}{2}", pieceY, rootX, directionLetters[pieceNewVector]);
			if (!Location.Entities.ContainsKey(newEntity))
			{
				continue;
			}
			
			int[,] newChains = (int[,])chains.Clone();
			newChains[chainNumber, pieceY] = pieceNewVector;
			
			// Walks the chain from the clicked row to the top. Any step that would leave columns
			// 0-5 is flattened to north and the column is clamped, so later segments stay on the
			// grid.
			int currentX = rootX;
			for (int j = pieceY; j < 4; j++)
			{
				currentX += newChains[chainNumber, j];
				if (currentX < 0)
				{
					newChains[chainNumber, j] = 0;
					currentX = 0;
				}
				if (currentX > 5)
				{
					newChains[chainNumber, j] = 0;
					currentX = 5;
				}
			}
			
			// Clamping can cancel the change. For example, a north segment in column 5 turned east
			// is flattened back to north, so the chain is unchanged and rotation 2 (west) is tried
			// instead.
			bool chainEquals = true;
			for (int y = 0; y < 4; y++)
			{
				if (chains[chainNumber, y] != newChains[chainNumber, y])
				{
					chainEquals = false;
				}
			}
			
			if (chainEquals)
			{
				continue;
			}
			
			chains = newChains;
			UpdateSegmentEntities();
			
			if (Check())
			{
				Skip();
			}
			
			break;
		}
		
		return base.EntityMouseDown (entity);
	}
	
	public override void Update ()
	{
		base.Update ();
		
		// Only a CloseupPuzzleVC is handled here. Because ShowPuzzleUIAutomatically returns false,
		// this is where the puzzle UI is enabled, once the rose is placed and the puzzle is
		// unfinished.
		CloseupPuzzleVC vc = LocationVC as CloseupPuzzleVC;
		if (vc == null)
		{
			return;
		}
		
		if (IsRosePlaced())
		{
			if (chains == null)
			{
				chains = ObtainChains();
			}
			
			if (!vc.PuzzleUIEnabled && !puzzleFinished)
			{
				vc.EnablePuzzleUI();
			}
		}
	}
	
	public override void LoadFromJson (LitJson.JsonData data)
	{
		base.LoadFromJson (data);
		if (data.Exists("Chains"))
		{
			chains = new int[2, 4];
			for (int i = 0; i < 2; i++)
			{
				for (int j = 0; j < 4; j++)
				{
					chains[i, j] = data["Chains"][i][j].AsInt32();
				}
			}
		}
	}
	
	public override LitJson.JsonData SaveToJson ()
	{
		LitJson.JsonData data = base.SaveToJson ();
		// Chains are saved only after the rose is placed, since before that the array can still be
		// null.
		if (IsRosePlaced())
		{
			LitJson.JsonData array = new LitJson.JsonData(LitJson.JsonType.Array);
			for (int i = 0; i < 2; i++)
			{
				LitJson.JsonData array2 = new LitJson.JsonData(LitJson.JsonType.Array);
				for (int j = 0; j < 4; j++)
				{
					array2.Add(chains[i, j]);
				}
				array.Add(array2);
			}
			data["Chains"] = array;
		}
		
		return data;
	}
}
