/*
 * A puzzle with four notes, each sliding along its own slanted line between points A and B. While
 * a note is held it follows the mouse's vertical position. On release it snaps to the nearest of
 * seven steps, each 0.166 of the line, and then the four positions are tested against a target
 * sequence. A match marks the location finished, locks the notes, plays the "Final" animation and
 * then Skip.
 */
using UnityEngine;

using HOGFramework.Constants;
using HOGFramework.model;
using FlatFramework;

public class ScaryForestSoundGardenPuzzle : PuzzleScript
{
	private bool puzzleUIShown = false;
	private int movingNote;

	/// <summary>
	/// Endpoints of a note's track in location coordinates, with A the top end (smaller y) and B
	/// the bottom end.
	/// </summary>
	private class NoteLine
	{
		public Vector2 A;
		public Vector2 B;
	}

	private NoteLine[] noteLines = new NoteLine[]
	{
		new NoteLine { A = new Vector2(399, 272), B = new Vector2(374, 448) },
		new NoteLine { A = new Vector2(474, 285), B = new Vector2(446, 459) },
		new NoteLine { A = new Vector2(548, 296), B = new Vector2(520, 468) },
		new NoteLine { A = new Vector2(622, 305), B = new Vector2(595, 482) }
	};

	public ScaryForestSoundGardenPuzzle(Location location) : base(location)
	{
		Reset();
	}

	public override bool ExitAllowed()
	{
		if(Location.MetaProperties.ContainsKey("PuzzleFinished") && Location.MetaProperties["PuzzleFinished"] == "1")
			return true;
		return base.ExitAllowed();
	}

	public override void Deactivate()
	{
		base.Deactivate();
		puzzleUIShown = false;
	}
	
	public override void Close()
	{
		(this.LocationVC as PuzzleVC).DisablePuzzleUI();
		base.Close();
	}

	public override void Reset()
	{
		// -1 means no note is held. The start steps {1, 0, 0, 6} are in sixths; for example, note
		// 1 starts at 272 + 1·(448 − 272)/6 ≈ 301.3.
		movingNote = -1;
		Location.Entities["Note01"].LocationAppearence.Performance.Enabled = true;
		Location.Entities["Note02"].LocationAppearence.Performance.Enabled = true;
		Location.Entities["Note03"].LocationAppearence.Performance.Enabled = true;
		Location.Entities["Note04"].LocationAppearence.Performance.Enabled = true;
		int[] pos = {1,0,0,6};

		for(int i=0; i<4; i++)
		{
			float y = noteLines[i].A.y + pos[i]*(noteLines[i].B.y-noteLines[i].A.y)/6.0f;
			SetNotePos(i, y);
		}
	}

	public override void Skip()
	{
		base.Skip();
		Location.MetaProperties["PuzzleFinished"] = "1";
		AudioManager.Instance.PlaySound(Sound.ItemReward, Sound.Volume.Full, Sound.Pan.Center, null);
		Close();
	}

	public override HOGFramework.model.Hint Hint()
	{
		return new Hint("$I need to arrange the notes so the harps play a certain tune. What did the Parrot say?$");
	}

	public override void Activate()
	{
		base.Activate();
		Reset();
	}


	private Vector2 GetMousePos()
	{
		// Maps the world mouse position into the location view's local space, the same space as
		// `noteLines`.
		Transform t = GameController.Instance.GetLocationVC(Location).transform;
		return t.worldToLocalMatrix.MultiplyPoint3x4(CameraController.WorldMousePosition);
	}

	/// <summary>
	/// Each note's fraction along its line must be within 0.084 of its target. That is about half
	/// of the 0.166 step, so only the intended step passes.
	/// </summary>
	private void CheckSequence()
	{
		float[] seq = { 0.0f, 1.0f, 1.0f, 0.831f };
		bool check = true;
		for(int i=0; i<4; i++)
		{
			FlatBounds b = Location.Entities[string.Format("Note{0:00}", i+1)].LocationAppearence.Bounds;
			NoteLine line = noteLines[i];
			float val = (b.Min.y - line.A.y) / (line.B.y-line.A.y);
			check = check && Mathf.Abs(val - seq[i]) < 0.084;
		}

		if(check)
		{
			(this.LocationVC as PuzzleVC).DisablePuzzleUI();
			Location.MetaProperties["PuzzleFinished"] = "1";
			for(int i=0; i<4; i++)
				Location.Entities[string.Format("Note{0:00}", i+1)].LocationAppearence.Performance.Enabled = false;
			MainChannel.AddLocAnimation ("Final");
			MainChannel.AddMethodCall ("Skip");
		}
	}

	public void Note01_MouseDown()
	{
		movingNote = 0;
	}

	public void Note02_MouseDown()
	{
		movingNote = 1;
	}
	
	public void Note03_MouseDown()
	{
		movingNote = 2;
	}

	public void Note04_MouseDown()
	{
		movingNote = 3;
	}

	/// <summary>
	/// `val1` rounds the fraction down to a 0.166 step and `val2` rounds it to the nearest step.
	/// For example, 0.5 gives 0.498 for both, and 0.6 gives 0.498 and 0.664, so the note takes
	/// 0.664.
	/// </summary>
	public void NoteMouseUp()
	{
		if(movingNote < 0) return;

		AudioManager.Instance.PlaySound("Game/ForestBeastTrap_Puzzle/Sounds/124_MetalClick.ogg", Sound.Volume.Full, Sound.Pan.Center, null);
		FlatBounds b = Location.Entities[string.Format("Note{0:00}", movingNote+1)].LocationAppearence.Bounds;
		NoteLine line = noteLines[movingNote];
		float val = (b.Min.y - line.A.y) / (line.B.y-line.A.y);
		float val1 = Mathf.FloorToInt(val / 0.166f) * 0.166f;
		float val2 = Mathf.FloorToInt((val + 0.083f) / 0.166f) * 0.166f;
		Debug.Log(string.Format("{0}  {1}  {2}", val,val1,val2));

		if(Mathf.Abs(val1 - val2) < float.Epsilon)
		{
			SetNotePos(movingNote, (line.B.y-line.A.y)*val1 + line.A.y);
		}
		else
		{
			SetNotePos(movingNote, (line.B.y-line.A.y)*val2 + line.A.y);
		}
		movingNote = -1;
		CheckSequence();
	}

	private void SetNotePos(int note, float y)
	{
		NoteLine line = noteLines[note];
		if(y < line.A.y) y = line.A.y;
		if(y > line.B.y) y = line.B.y;

		if(y >= line.A.y && y <= line.B.y)
		{
			float prog =  (y - line.A.y) / (line.B.y - line.A.y);
			FlatBounds b = Location.Entities[string.Format("Note{0:00}", note+1)].LocationAppearence.Bounds;
			Vector2 size = b.Size;
			Vector2 v = new Vector2((line.B.x - line.A.x)*prog + line.A.x, y);

			b.SetOriginSize(v, size);

			Location.Entities[string.Format("Note{0:00}", note+1)].LocationAppearence.Bounds = b;
		}
	}

	/// <summary>
	/// The UI is enabled once, when the view first runs logic. After that, a release snaps and
	/// checks before any further drag step, so a note never moves after it is let go.
	/// </summary>
	public override void Update()
	{
		base.Update();

		if(this.LocationVC != null && this.LocationVC.UpdateLogic && !puzzleUIShown)
		{
			puzzleUIShown = true;
			(this.LocationVC as PuzzleVC).EnablePuzzleUI();
		}

		if(!Location.MetaProperties.ContainsKey("PuzzleFinished") || Location.MetaProperties["PuzzleFinished"] != "1")
		{
			if(Input.GetMouseButtonUp(0))
			{
				NoteMouseUp();
			}
			
			if(movingNote > -1)
			{
				Vector2 pos = GetMousePos();
				SetNotePos(movingNote, pos.y);
			}
		}
	}
}
