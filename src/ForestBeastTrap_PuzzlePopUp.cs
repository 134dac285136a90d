/*
 * Polls five close-up parts every frame and, once all are enabled, sets AllPartsPlaced and moves
 * the player to ForestBeastTrap_Puzzle; the entities are looked up once in the constructor.
 */
using HOGFramework.model;
using HOGFramework.model.entity;
using UnityEngine;

public class ForestBeastTrap_PuzzlePopUp : LocationScript {
	private Entity[] neededEntities;
	private string[] neededEntitiesID = new string[] { "Gear01", "Gear02", "Gear03", "Lever", "Rope" };
	
	public ForestBeastTrap_PuzzlePopUp(Location location) : base(location) {
		neededEntities = new Entity[neededEntitiesID.Length];
		for(int i = 0; i < neededEntities.Length; ++i) {
			neededEntities[i] = this.Location.Entities[neededEntitiesID[i]];
		}
	}
	
	private bool CheckNeededEntities() {
		bool res = true;
		foreach(var entity in neededEntities) {
			// The result stays true only when every listed entity is enabled.
			res &= entity.LocationAppearence.Enabled;
		}
		return res;
	}
	
	public override void Update() {
		base.Update();
		// The AllPartsPlaced flag makes the move to the puzzle happen only once.
		if(!this.Location.MetaProperties.ContainsKey("AllPartsPlaced")  && CheckNeededEntities()) {
			this.Location.MetaProperties["AllPartsPlaced"] = "1";
			Player.currentPlayer.CurrentCloseUpLocation = null;
			Player.currentPlayer.GoToLocation("ForestBeastTrap_Puzzle");
		}
	}
}
