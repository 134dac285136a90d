using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using System.Linq;
using LitJson;
using HOGFramework.model;

/// <summary>
/// This class takes care of puzzles with polygon-shaped stone pieces (Cyralin puzzles).
/// Make sure the collider component is also added to the puzzle piece appearances.
/// </summary>
public class CyralinPuzzle : PuzzleScript
{
	protected PuzzleInfo puzzleInfo;
	private EntityState[] entityState = null;
	protected Entity selectedPiece;
	private EntityState selectedPieceState;
	private Vector2 lastPos;
	private float lastTan;
	private bool isMoving;
	private bool isRotating;
	private int minIndex;
	private int minIndexVC;

	protected enum RotationStep
	{
		None,
		Step5,
		Step10,
		Step15,
		Step30,
		Step45,
		Step60,
		Step90
	}

	protected class PuzzleInfo
	{
		/// <summary>
		/// The puzzle pieces. Containing entities and possible positions for placed pieces.
		/// </summary>
		public PuzzlePiece[] PuzzlePieces;

		/// <summary>
		/// The rotator.
		/// </summary>
		public Entity Rotator;

		/// <summary>
		/// Which step should be used when rotating a selected piece by using the rotator.
		/// </summary>
		public RotationStep RotationStep;

		/// <summary>
		/// Max error in position when placing a piece.
		/// </summary>
		public float PositionCheckRange;

		/// <summary>
		/// Mas error in angle when placing a piece.
		/// </summary>
		public float AngleCheckRange;

		/// <summary>
		/// The bounds for the pieces, every piece needs to be within those bounds.
		/// </summary>
		public FlatFramework.FlatBounds PositionRange;
	}

	protected class PuzzlePiece
	{
		public Entity Entity;
		public PiecePosition[] CorrectPositions;
	}

	protected class PiecePosition
	{
		public Vector2 Pos = new Vector2();

		/// <summary>
		/// Angle in degrees.
		/// </summary>
		public float Angle = 0.0f;

		public string Name = "";

		public PiecePosition()
		{
		}

		public PiecePosition(Vector2 position, float angle, string name)
		{
			Pos = position;
			Angle = angle;
			Name = name;
		}

		public PiecePosition(Vector2 position, float angle)
		{
			Pos = position;
			Angle = angle;
			// A fresh GUID keeps unnamed positions from sharing a slot name in
			// RemoveCorrectPosition.
			Name = Guid.NewGuid().ToString();
		}
	}

	/// <summary>
	/// Nonserializable class used to store the current stae of the polygon entities.
	/// </summary>
	private class EntityState
	{
		public Entity Entity;
		public float Angle;
		public Vector2 Center;

		/// <summary>
		/// Update the entitiy's position and rotation to match this state.
		/// </summary>
		/// <param name="puzzleInfo">The info about the puzzle.</param>
		public void UpdateEntityPositionAndRotation(PuzzleInfo puzzleInfo)
		{
			var locationAppearence = Entity.LocationAppearence;
			// Min/Max keep left <= right and bottom <= top even if the extents are negative.
			var left = Mathf.Min(Center.x - locationAppearence.Bounds.Extents.x, Center.x + locationAppearence.Bounds.Extents.x);
			var bottom = Mathf.Min(Center.y - locationAppearence.Bounds.Extents.y, Center.y + locationAppearence.Bounds.Extents.y);
			var right = Mathf.Max(Center.x - locationAppearence.Bounds.Extents.x, Center.x + locationAppearence.Bounds.Extents.x);
			var top = Mathf.Max(Center.y - locationAppearence.Bounds.Extents.y, Center.y + locationAppearence.Bounds.Extents.y);

			var amountX = 0.0f;
			var amountY = 0.0f;

			if(left < puzzleInfo.PositionRange.Min.x)
			{
				amountX = puzzleInfo.PositionRange.Min.x - left;
			}
			// If a piece is wider than PositionRange, this check runs after the left one and
			// overrides it, aligning the right edge.
			if(right > puzzleInfo.PositionRange.Max.x)
			{
				amountX = puzzleInfo.PositionRange.Max.x - right;
			}
			
			if(bottom < puzzleInfo.PositionRange.Min.y)
			{
				amountY = puzzleInfo.PositionRange.Min.y - bottom;
			}
			if(top > puzzleInfo.PositionRange.Max.y)
			{
				amountY = puzzleInfo.PositionRange.Max.y - top;
			}

			// Center itself is corrected, so the stored state stays clamped and later drags start
			// from the clamped position.
			Center.x = Center.x + amountX;
			Center.y = Center.y + amountY;
			
			Vector2 position;
			Vector2 scale;
			float rotation;
			// Center and Angle are passed with a pivot of (0.5, 0.5). The resulting position
			// becomes the new bounds origin, with the size unchanged.
			Body.TSRPToTSR(Center, Vector2.one, Angle, new Vector2(0.5f, 0.5f), Entity.LocationAppearence.Bounds.Size, out position, out scale, out rotation);
			locationAppearence.Bounds = FlatFramework.FlatBounds.OriginSize(position, locationAppearence.Bounds.Size);
			locationAppearence.Rotation = rotation;
		}
	}

	/// <summary>
	/// A class containing a float envelope. The envelope can be none looped, or looped at the max time of the last enevlope point.
	/// </summary>
	public class FloatEnv
	{
		private EnvPoint[] envelope;
		private float currTime;
		private float defaultValue;
		private bool isLooped;
		private float maxTime;

		public FloatEnv(float defValue, bool isLooped, EnvPoint[] envelope)
		{
			this.envelope = envelope;
			defaultValue = defValue;
			currTime = 0.0f;
			this.isLooped = isLooped;
			maxTime = float.NegativeInfinity;
			foreach(var point in envelope)
			{
				if(point.time > maxTime)
				{
					maxTime = point.time;
				}
			}
		}

		public float GetCurrValue()
		{
			if(envelope.Length == 1)
			{
				return envelope[0].value;
			}

			var indexes = new int[] { -1, -1 };

			// Assumes the points are sorted by ascending time. The last point at or before
			// currTime is the segment start.
			for(var i = 0; i < envelope.Length; i++)
			{
				if(envelope[i].time <= currTime)
				{
					indexes[0] = i;
				}
			}

			// Before the first point, and for an empty envelope, the default value is returned.
			if(indexes[0] < 0)
			{
				return defaultValue;
			}

			if(indexes[0] + 1 < envelope.Length)
			{
				indexes[1] = indexes[0] + 1;
			}
			else
			{
				// Past the last point, both indexes are equal, so diffTime is 0 and the last value
				// holds.
				indexes[1] = indexes[0];
			}

			var diffTime = envelope[indexes[1]].time - envelope[indexes[0]].time;
			if(diffTime == 0.0f)
			{
				return envelope[indexes[0]].value;
			}
			// Linear interpolation. For example, at time 0.25 between (0, 1.0) and (0.5, 0.5):
			// transition 0.5 gives 0.75.
			var transition = (currTime - envelope[indexes[0]].time) / diffTime;
			return envelope[indexes[0]].value + (envelope[indexes[1]].value - envelope[indexes[0]].value) * transition;
		}

		public void Update(float timeDelta)
		{
			currTime += timeDelta;
			// The loop restarts at exactly 0, dropping any overshoot beyond maxTime.
			if(isLooped && currTime >= maxTime)
			{
				currTime = 0.0f;
			}
		}

		public void ResetTime()
		{
			currTime = 0.0f;
		}

		public class EnvPoint
		{
			public float time;
			public float value;
		}
	}

	/// <summary>
	/// Create a new instance of the CyralinPuzzle class.
	/// </summary>
	/// <param name="location">The Location this puzzle is on.</param>
	public CyralinPuzzle(HOGFramework.model.Location location) : base(location)
	{
		// InitPuzzleInfo must be overridden to return non-null info with at least one piece, since
		// InitEntityState reads PuzzlePieces[0].
		puzzleInfo = InitPuzzleInfo();
		InitEntityState();
	}

	/// <summary>
	/// Return the angle in degrees for a specific rotation step.
	/// </summary>
	/// <param name="step">The step to look up.</param>
	/// <returns>The angle in degrees.</returns>
	private float RotationStepToAngle(RotationStep step)
	{
		var result = 0.0f;

		switch(puzzleInfo.RotationStep)
		{
			case RotationStep.Step5:
				result = 5.0f;
				break;
			case RotationStep.Step10:
				result = 10.0f;
				break;
			case RotationStep.Step15:
				result = 15.0f;
				break;
			case RotationStep.Step30:
				result = 30.0f;
				break;
			case RotationStep.Step45:
				result = 45.0f;
				break;
			case RotationStep.Step60:
				result = 60.0f;
				break;
			case RotationStep.Step90:
				result = 90.0f;
				break;
		}

		return result;
	}

	/// <summary>
	/// Return weather an entity is a puzzle piece.
	/// </summary>
	/// <param name="entity">The entity to check.</param>
	/// <returns>Weather an entity is a puzzle piece.</returns>
	private bool IsPuzzlePiece(Entity entity)
	{
		for(var i = 0; i < puzzleInfo.PuzzlePieces.Length; i++)
		{
			if(puzzleInfo.PuzzlePieces[i].Entity == entity)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Update the selected piece state for the selected entity.
	/// </summary>
	private void UpdateSelectedPieceState()
	{
		selectedPieceState = null;
		if(selectedPiece != null)
		{
			foreach(var state in entityState)
			{
				if(state.Entity == selectedPiece)
				{
					selectedPieceState = state;
					break;
				}
			}
		}
	}

	/// <summary>
	/// The current mouse position in the location's space.
	/// </summary>
	/// <returns>The current mouse position in the location's space.</returns>
	private Vector2 GetMousePos()
	{
		return GameController.Instance.GetLocationVC(Location).transform.worldToLocalMatrix.MultiplyPoint3x4(CameraController.WorldMousePosition);
	}

	/// <summary>
	/// Deselect the current piece and reset some vars.
	/// </summary>
	protected void DeselectPiece()
	{
		if(selectedPiece != null)
		{
			// Clears the pulse tint left by Update.
			selectedPiece.LocationAppearence.Color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			selectedPiece = null;
		}
		UpdateSelectedPieceState();
		isMoving = false;
		isRotating = false;
		// Rotator is only touched when rotation is enabled.
		if(puzzleInfo.RotationStep != RotationStep.None)
		{
			puzzleInfo.Rotator.LocationAppearence.Enabled = false;
		}
	}

	/// <summary>
	/// Set a new value for the minIndex var. Also init the entityState var.
	/// </summary>
	private void InitEntityState()
	{
		minIndex = Location.EntitiesInLocation.IndexOf(puzzleInfo.PuzzlePieces[0].Entity);
		entityState = new EntityState[puzzleInfo.PuzzlePieces.Length];
		
		for(int i = 0; i < entityState.Length; i++)
		{
			entityState[i] = new EntityState();
			entityState[i].Entity = puzzleInfo.PuzzlePieces[i].Entity;
			entityState[i].Angle = puzzleInfo.PuzzlePieces[i].Entity.LocationAppearence.Rotation;
			entityState[i].Center = puzzleInfo.PuzzlePieces[i].Entity.LocationAppearence.Bounds.Center;

			minIndex = Mathf.Min(minIndex, Location.EntitiesInLocation.IndexOf(puzzleInfo.PuzzlePieces[i].Entity));
		}
	}

	/// <summary>
	/// Shuffle the pieces around to random places and random rotations.
	/// </summary>
	private void ShufflePieces()
	{
		foreach(var state in entityState)
		{
			if(puzzleInfo.RotationStep != RotationStep.None)
			{
				// Random.Range(int, int) excludes its upper bound, so the factor is 0..8. For
				// example, Step45 * 8 = 360, which becomes 0, and Step5 gives at most 40 degrees.
				state.Angle = (RotationStepToAngle(puzzleInfo.RotationStep) * UnityEngine.Random.Range(0, 9)) % 360;
			}
			// Each range is inset by the piece's extents so the shuffled piece lies fully inside
			// PositionRange.
			state.Center = new Vector2(UnityEngine.Random.Range(puzzleInfo.PositionRange.Min.x + state.Entity.LocationAppearence.Bounds.Extents.x, puzzleInfo.PositionRange.Max.x - state.Entity.LocationAppearence.Bounds.Extents.x), UnityEngine.Random.Range(puzzleInfo.PositionRange.Min.y + state.Entity.LocationAppearence.Bounds.Extents.y, puzzleInfo.PositionRange.Max.y - state.Entity.LocationAppearence.Bounds.Extents.y));
			state.Entity.LocationAppearence.Performance.Enabled = true;
			state.UpdateEntityPositionAndRotation(puzzleInfo);
		}

		foreach(var puzzlePiece in puzzleInfo.PuzzlePieces)
		{
			foreach(var puzzlePos in puzzlePiece.CorrectPositions)
			{
				// Frees the slots marked by RemoveCorrectPosition by stripping the 7-character
				// "##used#" prefix.
				if(puzzlePos.Name.StartsWith("##used#"))
				{
					puzzlePos.Name = puzzlePos.Name.Remove(0, 7);
				}
			}
		}
	}

	/// <summary>
	/// Update the position of the rotator to be in the middle of the selected piece.
	/// </summary>
	private void UpdateRotatorPosition()
	{
		if(puzzleInfo.RotationStep != RotationStep.None)
		{
			FlatFramework.FlatBounds bounds = puzzleInfo.Rotator.LocationAppearence.Bounds;
			bounds.Center = selectedPieceState.Center;
			puzzleInfo.Rotator.LocationAppearence.Bounds = bounds;
		}
	}

	/// <summary>
	/// This function determens weather it is ok to click a puzzle piece. I.E. is this puzzle served by the book?
	/// </summary>
	/// <returns><c>true</c> if it is ok, <c>false<//c> if not.</returns>
	protected virtual bool IsActionAllowed()
	{
		return true;
	}

	/// <summary>
	/// Initializes pieces and positions them randomly and gives them random rotations.
	/// </summary>
	public override void Initialize ()
	{
		base.Initialize ();
		ShufflePieces();
	}

	private void InitMinIndex()
	{
		var vc = GameController.Instance.GetLocationVC(Location);
		minIndexVC = vc.ZOrderer.IndexOf(vc.GetEntityVC(puzzleInfo.PuzzlePieces[0].Entity).ZOrderer);
		minIndex = Location.EntitiesInLocation.IndexOf(puzzleInfo.PuzzlePieces[0].Entity);
		for(int i = 1; i < puzzleInfo.PuzzlePieces.Length; i++)
		{
			minIndex = Mathf.Min(minIndex, Location.EntitiesInLocation.IndexOf(puzzleInfo.PuzzlePieces[i].Entity));
			minIndexVC = Mathf.Min(minIndexVC, vc.ZOrderer.IndexOf(vc.GetEntityVC(puzzleInfo.PuzzlePieces[i].Entity).ZOrderer));
		}

		if(LocationVC is CloseupPuzzleVC && !(LocationVC as CloseupPuzzleVC).IsBackgroundInZOrderer())
		{
			// When IsBackgroundInZOrderer returns false, the view insertion point moves one slot
			// up.
			minIndexVC++;
		}
	}

	/// <summary>
	/// Activate this instance and update Z values.
	/// </summary>
	public override void Activate()
	{
		base.Activate ();
		UpdateZ();
		DeselectPiece();
	}

	/// <summary>
	/// Moves all already placed puzzle pieces to the lowest Z positions of the puzzle pieces,
	/// so the pieces that are not placed yet stay on top of them.
	/// </summary>
	private void UpdateZ()
	{
		// Recomputes the lowest indexes over all pieces before restacking.
		InitMinIndex ();
		var locationVC = GameController.Instance.GetLocationVC(Location);
		foreach(var piece in puzzleInfo.PuzzlePieces)
		{
			// Only placed pieces are moved down. Unplaced pieces keep their order above them.
			if(!piece.Entity.LocationAppearence.Performance.Enabled)
			{
				var pieceVC = locationVC.GetEntityVC (piece.Entity);
				Location.MoveEntity (piece.Entity, minIndex);
				locationVC.ZOrderer.Remove (pieceVC.ZOrderer);
				locationVC.ZOrderer.Insert (minIndexVC, pieceVC.ZOrderer);
				minIndex++;
				minIndexVC++;
			}
		}
	}

	/// <summary>
	/// Inits the puzzle info. Has to be overridden in inherited class.
	/// </summary>
	/// <returns>The puzzle info.</returns>
	protected virtual PuzzleInfo InitPuzzleInfo ()
	{
		return null;
	}

	/// <summary>
	/// Triggers the finish. E.g. gives the book, but first triggers an object and removes it.
	/// </summary>
	protected virtual void FinishPuzzle ()
	{
	}
	
	/// <summary>
	/// Does something with the piece afterwards when the user place the piece. To be overridden.
	/// </summary>
	/// <param name="pieceEntity">The entity of the placed piece.</param>
	protected virtual void PiecePlaced(Entity pieceEntity)
	{
	}

	/// <summary>
	/// Deselects the selected piece, shuffles the pieces again and updates the Z values.
	/// </summary>
	public override void Reset ()
	{
		if(selectedPiece != null)
		{
			DeselectPiece();
		}

		ShufflePieces();

		UpdateZ();
	}

	/// <summary>
	/// Call base Skip function, then finish the puzzle.
	/// </summary>
	public override void Skip ()
	{
		base.Skip ();
		FinishPuzzle ();
	}

	/// <summary>
	/// Checks if piece that had been pressed has belonged to the puzzle and calls base functionality
	/// </summary>
	/// <param name="entity">Entity.</param>
	public override bool EntityMouseDown (Entity entity)
	{
		// Pressing a different piece drops the current selection before the base class handles the
		// press.
		if(IsPuzzlePiece(entity) && selectedPiece != null && selectedPiece != entity)
		{
			DeselectPiece();
		}
		bool baseReturn = base.EntityMouseDown (entity);
		// If the base rejects the press, nothing else is done.
		if(!baseReturn)
		{
			return false;
		}
		if(IsActionAllowed())
		{
			if(IsPuzzlePiece(entity))
			{
				PieceMouseDown(entity);
			}
			else if(puzzleInfo.RotationStep != RotationStep.None && entity == puzzleInfo.Rotator)
			{
				RotatorMouseDown();
			}
		}
		return true;
	}

	/// <summary>
	/// Call base Implementation
	/// </summary>
	/// <param name="entity">Entity.</param>
	public override bool EntityMouseUp (Entity entity)
	{
		return base.EntityMouseUp (entity);
	}

	/// <summary>
	/// Function that governs actions to be taken on piece down 
	/// </summary>
	/// <param name="entity">Entity of the pressed puzzle piece</param>
	public void PieceMouseDown(Entity entity)
	{
		lastPos = GetMousePos();
		// The first press only selects the piece. Dragging starts on a press on the already
		// selected piece.
		if(selectedPiece == entity)
		{
			isMoving = true;
		}
		else
		{
			selectedPiece = entity;
			UpdateSelectedPieceState();
			if(puzzleInfo.RotationStep != RotationStep.None)
			{
				puzzleInfo.Rotator.LocationAppearence.Enabled = true;
				puzzleInfo.Rotator.LocationAppearence.Performance.Enabled = true;
				UpdateRotatorPosition();
			}
			// Restarts the pulse at full brightness for each newly selected piece.
			colorEnv.ResetTime();
		}
	}
	
	/// <summary>
	/// Utility function that checks if a value is 'between' two values
	/// </summary>
	/// <returns><c>true</c> if value is between a and b; otherwise, <c>false</c>.</returns>
	/// <param name="value">Value to check</param>
	/// <param name="a">boundary a</param>
	/// <param name="b">boundary b</param>
	private bool InRange(float value, float a, float b)
	{
		// Accepts the bounds in either order.
		return (value >= a && value <= b) || (value >= b && value <= a);
	}

	/// <summary>
	/// Utility function that checks if all puzzle pieces have been placed
	/// </summary>
	/// <returns><c>true</c> if is finished; otherwise, <c>false</c>.</returns>
	private bool IsFinished()
	{
		bool finished = true;
		foreach(var puzzlePiece in puzzleInfo.PuzzlePieces)
		{
			// True when there are no pieces.
			finished &= !puzzlePiece.Entity.LocationPerformanceEnabled;
		}
		return finished;
	}

	/// <summary>
	/// Function that removes potential replacement locations for a puzzle piece based on the box it was just placed in
	/// </summary>
	/// <param name="name">Name of the box (corresponds to the name of correctPositions)</param>
	private void RemoveCorrectPosition(string name)
	{	
		foreach(var puzzlePiece in puzzleInfo.PuzzlePieces)
		{
			for(int i = 0; i < puzzlePiece.CorrectPositions.Length; i++)
			{
				// Marks every position with this slot name, or with "name#suffix", as used on all
				// pieces, not only the placed one, so a filled slot can't accept another piece.
				if(puzzlePiece.CorrectPositions[i].Name == name || puzzlePiece.CorrectPositions[i].Name.StartsWith(name + "#"))
				{
					puzzlePiece.CorrectPositions[i].Name = "##used#" + puzzlePiece.CorrectPositions[i].Name;
				}
			}
		}
	}

	/// <summary>
	/// Governs what is to happen whenever a puzzle piece is lifted
	/// </summary>
	/// <param name="entity">Entity of the lifted puzzle piece</param>
	public void PieceMouseUp(Entity entity)
	{
		// The argument is ignored, since Update passes null; the check always uses selectedPiece
		// and only runs after a move or rotation.
		if(isMoving || isRotating)
		{
			// C# % keeps the sign of the dividend, so 720 is added before the second modulo. For
			// example, a rotation of -30 gives (720 - 30) % 360 = 330, and 400 gives (720 + 40) %
			// 360 = 40.
			float movRot = (720 + Mathf.Round(selectedPiece.LocationAppearence.Rotation) % 360) % 360;
			/* Which piece has been moved? */
			PuzzlePiece puzzlePiece = null;
			foreach(var p in puzzleInfo.PuzzlePieces)
			{
				if(p.Entity == selectedPiece)
				{
					puzzlePiece = p;
					break;
				}
			}
			if (puzzlePiece == null) {
				return;
			}

			var cBounds = selectedPiece.LocationAppearence.Bounds;
			foreach(var correctPos in puzzlePiece.CorrectPositions)
			{
				if(!correctPos.Name.StartsWith("##used#"))
				{
					// The match is made on the bounds' Min corner, not the center, and
					// CorrectPositions are given in the same corner space.
					if(InRange(cBounds.Min.x, correctPos.Pos.x - puzzleInfo.PositionCheckRange, correctPos.Pos.x + puzzleInfo.PositionCheckRange))
					{
						if(InRange(cBounds.Min.y, correctPos.Pos.y - puzzleInfo.PositionCheckRange, correctPos.Pos.y + puzzleInfo.PositionCheckRange))
						{
							// The second test covers the wrap at 0/360. For example, a target of 0
							// and a rotation of 355 differ by -355, but 360 - 355 = 5 still lies
							// within an AngleCheckRange of 5.
							if(InRange(correctPos.Angle - movRot, -puzzleInfo.AngleCheckRange, puzzleInfo.AngleCheckRange) || InRange(360 - Mathf.Abs(correctPos.Angle - movRot), -puzzleInfo.AngleCheckRange, puzzleInfo.AngleCheckRange))
							{
								/* we have a hit! lets reset the piece */
								selectedPiece.LocationAppearence.Rotation = correctPos.Angle;
								// Shifts the bounds so that Min lands exactly on correctPos.Pos,
								// keeping the size.
								cBounds.Center = cBounds.Center + (correctPos.Pos - cBounds.Min);
								selectedPiece.LocationAppearence.Bounds = cBounds;
								// A disabled Performance marks the piece as placed. IsFinished,
								// UpdateZ and LoadFromJson all read this flag.
								selectedPiece.LocationAppearence.Performance.Enabled = false;
								var correctPosName = correctPos.Name;
								//split of the number if there exists one
								if(correctPosName.Contains("#"))
								{
									// Cuts the name at the first '#', so "box#2" becomes "box" and
									// every numbered variant of the slot is marked used.
									correctPosName = correctPosName.Substring(0, correctPosName.IndexOf("#"));
								}
								RemoveCorrectPosition(correctPosName);
								// Placed pieces are inserted at minIndex, which then advances, so
								// they stack below all unplaced pieces in both the entity list and
								// the view z-order.
								Location.MoveEntity(selectedPiece, minIndex);
								var locationVC = GameController.Instance.GetLocationVC(Location);
								locationVC.ZOrderer.Remove(locationVC.GetEntityVC(selectedPiece).ZOrderer);
								locationVC.ZOrderer.Insert(minIndexVC, locationVC.GetEntityVC(selectedPiece).ZOrderer);
								minIndex++;
								minIndexVC++;
								PiecePlaced(selectedPiece);
								DeselectPiece();
								break;
							}
						}
					}
				}
			}
			isMoving = false;
			isRotating = false;

			// Finishing goes through Skip, which calls FinishPuzzle.
			if(IsFinished())
			{
				Skip();
			}
		}
	}

	/// <summary>
	/// Update the selected piece's  position and rotation according to it's current matrix
	/// </summary>
	public void UpdateSelectedPieceBounds()
	{
		selectedPieceState.UpdateEntityPositionAndRotation(puzzleInfo);
		if(puzzleInfo.RotationStep != RotationStep.None)
		{
			UpdateRotatorPosition();
		}
	}

	/// <summary>
	/// Functionality for the rotator (in scene): turn the selected puzzle piece a little bit counter-clockwise
	/// </summary>
	public void RotatorMouseDown()
	{
		// Subtracts one step and wraps into [0, 360). For example, 0 - 45 = -45 gives 315.
		selectedPieceState.Angle -= RotationStepToAngle (puzzleInfo.RotationStep);
		if(selectedPieceState.Angle < 0)
			selectedPieceState.Angle += 360;

		UpdateSelectedPieceBounds();
		isRotating = true;
		// Runs the placement check immediately, so a rotation alone can snap a piece into place.
		PieceMouseUp(selectedPiece);
	}

	/// <summary>
	/// The brightness pulses 1.0 → 0.5 → 1.0 over one second and repeats while a piece is selected.
	/// </summary>
	FloatEnv colorEnv = new FloatEnv(0.0f, true, 
		new FloatEnv.EnvPoint[] { new FloatEnv.EnvPoint() { value = 1.0f },
									new FloatEnv.EnvPoint() { time = 0.5f, value = 0.5f } ,
									new FloatEnv.EnvPoint() { time = 1.0f, value = 1.0f } }); 
	
	public override void Update()
	{
		base.Update ();
		if(Input.GetMouseButtonUp(0))
		{
			PieceMouseUp(null);
		}
		
		if(selectedPiece != null)
		{
			var mod = colorEnv.GetCurrValue();
			selectedPiece.LocationAppearence.Color = new Color(mod, mod, mod, 1.0f);
			colorEnv.Update(Time.deltaTime);
			
			if(isMoving)
			{
				var currPos = GetMousePos();
				var newCenter = selectedPieceState.Center;
				// Moves by the mouse delta, so the grab offset inside the piece is kept.
				newCenter = new Vector2(newCenter.x + currPos.x - lastPos.x, newCenter.y + currPos.y - lastPos.y);
				selectedPieceState.Center = newCenter;
				UpdateSelectedPieceBounds();
				lastPos = currPos;
			}
		}
	}
	
	///<summary>
	/// Overwrite the LoadFromJson as we need to "reset" the puzzle piece positions to their saved positions
	/// </summary>
	/// <param name="data">The JSON object to load from</param>
	public override void LoadFromJson (JsonData data)
	{
		base.LoadFromJson (data);
		
		
		if (data.Exists ("PuzzlePieces")) 
		{
			for (int i = 0; i < data ["PuzzlePieces"].Count; i++) 
			{
				var piece = data["PuzzlePieces"][i];
				var puzzlePiece = new PuzzlePiece();
				puzzlePiece.Entity = Location.Entities[piece["Entity"].ToString()];
				puzzlePiece.CorrectPositions = new PiecePosition[piece["Positions"].Count];
				for(int j = 0; j < piece["Positions"].Count; j++)
				{
					var piecePosition = new PiecePosition(new Vector2(piece["Positions"][j].AsSingle("X", 0.0f),
					                                                  piece["Positions"][j].AsSingle("Y", 0.0f)),
					                                      piece["Positions"][j].AsSingle("Angle", 0.0f),
					                                     	piece["Positions"][j].AsString("Name", Guid.NewGuid().ToString()));
					puzzlePiece.CorrectPositions[j] = piecePosition;
				}
				// Overwrites by index into the existing array, so the saved piece count must not
				// exceed PuzzlePieces.Length.
				puzzleInfo.PuzzlePieces[i] = puzzlePiece;
			}

			minIndex = data["MinIndex"].AsInt32();
			minIndexVC = data["MinIndexVC"].AsInt32();
			var entityStatesData = data["EntityStates"];
			// Saved states are matched by array position, not by the stored Entity ID.
			for(int j = 0; j < entityState.Length; j++)
			{
				// Placed pieces keep their snapped appearance and are not repositioned from the
				// save.
				if(entityState[j].Entity.LocationAppearence.Performance.Enabled)
				{
					entityState[j].Angle = entityStatesData[j].AsSingle("Angle", 0.0f);
					entityState[j].Center = new Vector2(entityStatesData[j].AsSingle("PositionX", entityState[j].Entity.LocationAppearence.Bounds.Center.x),
					                                    entityStatesData[j].AsSingle("PositionY", entityState[j].Entity.LocationAppearence.Bounds.Center.y));
					entityState[j].UpdateEntityPositionAndRotation(puzzleInfo);
				}
			}
		}
		else
		{
			// Without saved pieces the puzzle starts shuffled.
			Reset ();
		}
	}

	/// <summary>
	/// Overwrite the SaveToJson meethod as we need to save the puzzle piece positiones
	/// </summary>
	/// <returns>The JSON object with the save data.</returns>
	public override JsonData SaveToJson ()
	{
		var data = base.SaveToJson ();

		var puzzlePieceData = new JsonData(JsonType.Array);
		for(int i = 0; i < puzzleInfo.PuzzlePieces.Length; i++)
		{
			var pieceData = new JsonData(JsonType.Object);
			pieceData["Entity"] = puzzleInfo.PuzzlePieces[i].Entity.ID;
			var posData = new JsonData(JsonType.Array);
			pieceData["Positions"] = posData;
			for(int j = 0; j < puzzleInfo.PuzzlePieces[i].CorrectPositions.Length; j++)
			{
				var jsonPosData = new JsonData(JsonType.Object);
				jsonPosData["Name"] = puzzleInfo.PuzzlePieces[i].CorrectPositions[j].Name;
				jsonPosData["Angle"] = puzzleInfo.PuzzlePieces[i].CorrectPositions[j].Angle;
				jsonPosData["X"] = puzzleInfo.PuzzlePieces[i].CorrectPositions[j].Pos.x;
				jsonPosData["Y"] = puzzleInfo.PuzzlePieces[i].CorrectPositions[j].Pos.y;

				posData.Add(jsonPosData);
			}
			puzzlePieceData.Add(pieceData);
		}
		data["PuzzlePieces"] = puzzlePieceData;

		var entityStatesData = new JsonData(JsonType.Array);
		for(int i = 0; i < entityState.Length; i++)
		{
			var stateData = new JsonData(JsonType.Object);
			stateData["Entity"] = entityState[i].Entity.ID;
			stateData["Angle"] = entityState[i].Angle;
			stateData["PositionX"] = entityState[i].Center.x;
			stateData["PositionY"] = entityState[i].Center.y;
			entityStatesData.Add(stateData);
		}
		
		// MinIndex and MinIndexVC are saved so later placements keep stacking at the right depth
		// after a load.
		data["EntityStates"] = entityStatesData;
		data["MinIndex"] = minIndex;
		data["MinIndexVC"] = minIndexVC;
		return data;
	}
}
