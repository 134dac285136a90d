/*
 * Runs a grid-click puzzle on the Wall entity. Once StarLeft, StarRight and Handle are all
 * enabled, the location's MetaProperties mark it active and a frame animation plays. Each left
 * click maps to a 7 by 7 grid cell and is marked by one of five cell entities; a wrong cell is
 * shown for 2 seconds before all marks clear. Five correct cells lead, 2 seconds later, to
 * FinishPuzzle.
 */
using System.Collections.Generic;
using UnityEngine;

using HOGFramework.Constants;
using HOGFramework.model;
using FlatFramework;
using CustomCollections;

public class CastleThroneRoomPuzzle : PuzzleScript
{
	private Entity[] cells;
	/// <summary>
	/// −1 waits after a wrong cell, 1 accepts clicks, 2 waits after the last correct cell and 3 is
	/// finished; the initial 0 also accepts clicks. stateCounter counts the waits down in seconds.
	/// </summary>
	private int state;
	private float stateCounter = 0f;
	
	/// <summary>
	/// Grid cells as (column, row) that must be clicked, in any order.
	/// </summary>
	UnityEngine.Vector2[] correctCoords = new UnityEngine.Vector2[] { new UnityEngine.Vector2(1, 6), new UnityEngine.Vector2(2, 2),
		new UnityEngine.Vector2(4, 5), new UnityEngine.Vector2(3, 1), new UnityEngine.Vector2(2, 0) };
	CustomCollections.List<UnityEngine.Vector2> currCoords = new CustomCollections.List<UnityEngine.Vector2>();
	
	public CastleThroneRoomPuzzle(Location location) : base(location)
	{
		cells = new Entity[5];
		for (int i = 1; i <= 5; i++)
		{
			// Entities Cell01 to Cell05, one mark per click.
			cells[i - 1] = Location.Entities[string.Format("Cell{0:00}", i)];
			cells[i - 1].LocationAppearence.Enabled = false;
		}
	}

	private void FinishPuzzle()
	{
		// Setting PuzzleEnabled to "2" stops Update from calling PuzzleUpdate.
		Location.MetaProperties["PuzzleEnabled"] = "2";
		HideCells();
		AudioManager.Instance.PlaySound(Sound.ItemReward, Sound.Volume.Full, Sound.Pan.Center, null);
		state = 3;
		(LocationVC as PuzzleVC).DisablePuzzleUI();
		this.MainChannel.AddLocAnimation("Wall");
	}

	private void HideCells()
	{
		foreach (Entity ent in cells)
			ent.LocationAppearence.Enabled = false;
	}

	public override Hint Hint()
	{
		Hint result = base.Hint();
		if (result == null)
		{
			if (!Location.MetaProperties.ContainsKey("PuzzleEnabled") && Location.Entities["StarLeft"].LocationAppearence.Enabled &&
				Location.Entities["StarRight"].LocationAppearence.Enabled && Location.Entities["Handle"].LocationAppearence.Enabled)
				result = new Hint("$I need to lift the frame.$", new Hint.EntityPosition(Location.Entities["FrameLiftArea"]));
			else if (Location.MetaProperties.ContainsKey("PuzzleEnabled") && Location.MetaProperties["PuzzleEnabled"] == "1")
			{
				UnityEngine.Vector2 vec = UnityEngine.Vector2.zero;
				FlatBounds bounds = Location.Entities["Wall"].LocationAppearence.Bounds;
				// The grid origin is 27 units right of the wall's minimum. The hint points into
				// the first correct cell not yet clicked, e.g. (2, 2) gives min + (137, 100).
				UnityEngine.Vector2 min = bounds.Min + new UnityEngine.Vector2(27, 0);
				foreach (UnityEngine.Vector2 v1 in correctCoords)
				{
					bool exists = false;
					foreach (UnityEngine.Vector2 v2 in currCoords)
						if (v1.Equals(v2))
						{
							exists = true;
							break;
						}
					if (!exists)
					{
						vec = v1;
						break;
					}
				}
				UnityEngine.Vector2 pos = new UnityEngine.Vector2(min.x + vec.x * 57f + 23f, min.y + vec.y * 42f + 16f);
				result = new Hint("$Click here.$", new Hint.VectorPosition(pos));
			}
		}
		return result;
	}

	/// <summary>
	/// Turns the UI back on when the puzzle is already active.
	/// </summary>
	public override void Awake()
	{
		base.Awake();
		if (Location.MetaProperties.ContainsKey("PuzzleEnabled") && Location.MetaProperties["PuzzleEnabled"] == "1")
			(LocationVC as PuzzleVC).EnablePuzzleUI();
	}

	public override void Close()
	{
		(LocationVC as PuzzleVC).DisablePuzzleUI();
		base.Close();
	}
	
	public override void Skip()
	{
		base.Skip();
		FinishPuzzle();
	}

	public override void Reset()
	{
		base.Reset();
		HideCells();
		currCoords.Clear();
	}

	void PuzzleUpdate()
	{
		if (Location.MetaProperties.ContainsKey("StartPuzzle") && Location.MetaProperties["StartPuzzle"] == "1")
		{
			// StartPuzzle moves from "1" to "2" so the exit is hidden and the UI enabled only
			// once.
			Location.MetaProperties["StartPuzzle"] = "2";
			Location.Entities["ToThroneRoom"].LocationAppearence.Performance.Enabled = false;
			Location.Entities["ToThroneRoom"].LocationAppearence.Enabled = false;
			(LocationVC as PuzzleVC).EnablePuzzleUI();
		}
		if (state == -1)
		{
			if (stateCounter > 0)
				stateCounter -= Time.deltaTime;
			else if (stateCounter <= 0)
			{
				HideCells();
				state = 1;
				currCoords.Clear();
			}
		}
		else if (state == 2)
		{
			if (stateCounter > 0)
				stateCounter -= Time.deltaTime;
			else if (stateCounter <= 0)
				FinishPuzzle();
		}
		else if (Input.GetMouseButtonDown(0) && (!Location.Entities["FrameLiftArea"].LocationAppearence.Enabled))
		{
			FlatBounds bounds = Location.Entities["Wall"].LocationAppearence.Bounds;
			UnityEngine.Vector2 min = bounds.Min + new UnityEngine.Vector2(27, 0);
			UnityEngine.Vector2 mousePos = (UnityEngine.Vector2)this.LocationVC.transform.worldToLocalMatrix.MultiplyPoint3x4(CameraController.WorldMousePosition) - min;
			// A click at (120, 90) from the origin lands in cell (2, 2); clicks outside columns
			// and rows 0–6 are ignored, as are cells already clicked.
			UnityEngine.Vector2 coords = new UnityEngine.Vector2(Mathf.Floor(mousePos.x / 57f), Mathf.Floor(mousePos.y / 42f));
			if (coords.x < 0 || coords.y < 0 || coords.x > 6 || coords.y > 6)
				return;
			
			foreach (UnityEngine.Vector2 v in currCoords)
				if (v.Equals(coords))
					return;
			
			currCoords.Add(coords);
			// The count stays at five or fewer, because a wrong click or a fifth correct one
			// switches state away from accepting clicks until the marks clear or the puzzle ends.
			int curr = currCoords.Count - 1;
			cells[curr].LocationAppearence.Bounds = new FlatBounds(min.x + coords.x * 57f - 5, min.y + coords.y * 42f - 5, 68, 54);

			bool isCorrect = false;
			foreach (UnityEngine.Vector2 v in correctCoords)
				if (v.Equals(currCoords[curr]))
				{
					isCorrect = true;
					break;
				}

			if (isCorrect)
			{
				cells[curr].LocationAppearence.GraphicsURL = "Game/CastleThroneRoomPuzzle/CellSelection.ani";
				cells[curr].LocationAppearence.Enabled = true;
				state = 1;
				// All five found: wait 2 s in state 2, then finish.
				if (currCoords.Count == correctCoords.Length)
				{
					stateCounter = 2f;
					state = 2;
				}
			}
			else
			{
				cells[curr].LocationAppearence.GraphicsURL = "Game/CastleThroneRoomPuzzle/CellSelectionWrong.ani";
				cells[curr].LocationAppearence.Enabled = true;
				state = -1;
				stateCounter = 2f;
			}
		}
	}
	
	public override void Update()
	{
		base.Update();
		if (Location.Entities["StarLeft"].LocationAppearence.Enabled && Location.Entities["StarRight"].LocationAppearence.Enabled &&
			Location.Entities["Handle"].LocationAppearence.Enabled)
		{
			if (!Location.MetaProperties.ContainsKey("PuzzleEnabled"))
			{
				Location.MetaProperties["PuzzleEnabled"] = "1";
				Location.MetaProperties["StartPuzzle"] = "1";
				Location.LocationScript.MainChannel.AddLocAnimation("Frame");
			}
		}
		if (Location.MetaProperties.ContainsKey("PuzzleEnabled") && Location.MetaProperties["PuzzleEnabled"] == "1")
			PuzzleUpdate();
	}
}
