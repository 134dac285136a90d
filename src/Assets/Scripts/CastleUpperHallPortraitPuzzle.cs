/*
 * Drives a two-stage portrait puzzle. First all six torn pieces (Part01–Part06) must be enabled;
 * then the CyralinPuzzle base lets the player move and rotate them into place. Update watches the
 * pieces and sets allPartsPlaced, which gates both the puzzle UI and the actions the base class
 * allows. FinishPuzzle records PuzzleFinished in the location metadata, closes the exit and gives
 * the player the Blue item.
 */
using HOGFramework.Constants;
using HOGFramework.model;
using FlatFramework;
using UnityEngine;
using LitJson;

public class CastleUpperHallPortraitPuzzle : CyralinPuzzle
{
	private Entity[] neededEntities;
	private bool allPartsPlaced;
	
	public CastleUpperHallPortraitPuzzle (Location location) : base(location)
	{
	}

	static string[] neededEntitiesID =
	{
		"Part01",
		"Part02",
		"Part03",
		"Part04",
		"Part05",
		"Part06",
	};
	
	private bool CheckNeededEntities()
	{
		bool result = true;
		foreach (var entity in neededEntities)
		{
			result &= entity.LocationAppearence.Enabled;
		}
		
		return result;
	}
	
	public override bool ShowPuzzleUIAutomatically ()
	{
		return allPartsPlaced;
	}
	
	protected override bool IsActionAllowed ()
	{
		return allPartsPlaced;
	}
	
	public override void Activate ()
	{
		// The piece entities are looked up each time the location activates; CheckNeededEntities
		// in Update reads this array.
		neededEntities = new Entity[neededEntitiesID.Length];
		for (int i = 0; i < neededEntities.Length; i++)
		{
			neededEntities[i] = Location.Entities[neededEntitiesID[i]];
		}
		
		base.Activate ();
		
		// After a reload allPartsPlaced is already true, so Update will not enable the UI again.
		// It is enabled here instead, unless the puzzle is finished.
		if (allPartsPlaced && !Location.MetaProperties.ContainsKey("PuzzleFinished"))
		{
			(LocationVC as PuzzleVC).EnablePuzzleUI();
		}
	}
	
	public override Hint Hint ()
	{
		if (!allPartsPlaced)
		{
			return base.Hint ();
		}
		
		return new Hint("$I wonder whose portrait this is all torn up. I should arrange the pieces to find the answer.$");
	}
	
	public override void Update ()
	{
		base.Update ();
		
		if (!allPartsPlaced && CheckNeededEntities())
		{
			// This runs once per unsolved puzzle: allPartsPlaced is then true and skips it, and
			// PuzzleFinished blocks it after solving. Disabling Back's performance happens at the
			// same moment the arrangement stage starts.
			if (!Location.MetaProperties.ContainsKey("PuzzleFinished"))
			{
				Location.Entities["Back"].LocationAppearence.Performance.Enabled = false;
				allPartsPlaced = true;
				(LocationVC as PuzzleVC).EnablePuzzleUI();
			}
		}
	}
	
	protected override CyralinPuzzle.PuzzleInfo InitPuzzleInfo ()
	{
		CyralinPuzzle.PuzzleInfo result = new CyralinPuzzle.PuzzleInfo();
		result.RotationStep = RotationStep.Step45;
		// Each piece has exactly one accepted position, at angle 0.
		result.PuzzlePieces = new PuzzlePiece[]
		{
			new PuzzlePiece()
			{
				Entity = Location.Entities["Part01"],
				CorrectPositions = new PiecePosition[]
				{
					new PiecePosition(new Vector2(360, 352), 0)
				}
			},
			
			new PuzzlePiece()
			{
				Entity = Location.Entities["Part02"],
				CorrectPositions = new PiecePosition[]
				{
					new PiecePosition(new Vector2(506, 445), 0)
				}
			},
			
			new PuzzlePiece()
			{
				Entity = Location.Entities["Part03"],
				CorrectPositions = new PiecePosition[]
				{
					new PiecePosition(new Vector2(453, 389), 0)
				}
			},
			
			new PuzzlePiece()
			{
				Entity = Location.Entities["Part04"],
				CorrectPositions = new PiecePosition[]
				{
					new PiecePosition(new Vector2(364, 261), 0)
				}
			},
			
			new PuzzlePiece()
			{
				Entity = Location.Entities["Part05"],
				CorrectPositions = new PiecePosition[]
				{
					new PiecePosition(new Vector2(536, 197), 0)
				}
			},
			
			new PuzzlePiece()
			{
				Entity = Location.Entities["Part06"],
				CorrectPositions = new PiecePosition[]
				{
					new PiecePosition(new Vector2(367, 167), 0)
				}
			},
		};
		
		// The PositionRange bounds and the two check ranges of 20 are handed to the CyralinPuzzle
		// base through this info object.
		result.PositionRange = new FlatBounds(273, 108, 476, 562);
		result.PositionCheckRange = 20;
		result.AngleCheckRange = 20;
		result.Rotator = Location.Entities["Rotator"];
		
		return result;
	}
	
	protected override void FinishPuzzle ()
	{
		// Recorded in the location metadata so that Activate and Update no longer enable the
		// puzzle UI.
		Location.MetaProperties["PuzzleFinished"] = "1";
		if (LocationVC is PuzzleVC)
		{
			(LocationVC as PuzzleVC).DisablePuzzleUI();
		}
		
		// The ToUpperHall exit is hidden and made inert, and then the solve animation and the Blue
		// pickup are queued on MainChannel.
		Location.Entities["ToUpperHall"].LocationAppearence.Enabled = false;
		Location.Entities["ToUpperHall"].LocationAppearence.Performance.Enabled = false;
		
		MainChannel.AddLocAnimation("Solve");
		MainChannel.AddPickUp(Location.Entities["Blue"], HOGFramework.model.entity.PickUpMode.ToInventory);
		
		AudioManager.Instance.PlaySound(Sound.ItemReward, Sound.Volume.Full, Sound.Pan.Center, null);
	}
	
	public override void LoadFromJson (JsonData data)
	{
		base.LoadFromJson (data);
		// Defaults to false for saves that lack the key.
		allPartsPlaced = data.AsBool("AllPartsPlaced", false);
	}
	
	public override JsonData SaveToJson ()
	{
		JsonData result = base.SaveToJson ();
		result["AllPartsPlaced"] = allPartsPlaced;
		return result;
	}
}
