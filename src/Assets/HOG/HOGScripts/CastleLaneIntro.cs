/*
 * Serves as the castle lane entry point. On the first visit, Activate sets the chapter to 2 and
 * queues a cutscene and a return to CastleLane. SwitchToNextLocation fills the inventory with
 * items from earlier locations and then sends the player to CastleMainHall.
 */
using HOGFramework;
using UnityEngine;
using HOGFramework.model;

public class CastleLaneIntro : LocationScript
{
    public CastleLaneIntro(Location location) : base(location) { }

    /// <summary>
    /// Each of the first three items goes through the same steps: it is added to the inventory, its
    /// PickupCount is incremented, and it is removed from its source location so it no longer
    /// appears there. The remaining items are passed to PutToInventory by a dotted name.
    /// </summary>
    public void SwitchToNextLocation()
    {
        //Sun Stone
        Entity sunStone = Player.currentPlayer.Locations["Forest02"].Entities["SunDisk"];
        Player.currentPlayer.Inventory.Add(sunStone);
        sunStone.PickupCount++;
        Player.currentPlayer.Locations["Forest02"].ExtractEntity(sunStone);

        // Hammer
        Entity cHammer = Player.currentPlayer.Locations["CaravanCamp"].Entities["Hammer"];
        Player.currentPlayer.Inventory.Add(cHammer);
        cHammer.PickupCount++;
        Player.currentPlayer.Locations["CaravanCamp"].ExtractEntity(cHammer);

        //FHLitTorch
        Entity lighter = Player.currentPlayer.Locations["ForestHuntersCamp"].Entities["LitTorch"];
        Player.currentPlayer.Inventory.Add(lighter);
        lighter.PickupCount++;
        Player.currentPlayer.Locations["ForestHuntersCamp"].ExtractEntity(lighter);

        PutToInventory("CastleArmoryNightChainPopUp.Ruby");
        PutToInventory("CastleMainHall.Ruby");
        PutToInventory("CastleThroneRoomPuzzle.Ruby");

        PutToInventory("CastleChapel.Diamond");
        PutToInventory("CastleMainHallTop.Diamond");
        PutToInventory("CastleThroneRoom.Diamond");

        PutToInventory("CastleDiningRoomHOG.GreenGlass");
        PutToInventory("CastleDiningRoomNight.Yellow");
        PutToInventory("CastleDiningRoomNight.Red");
        PutToInventory("CastleDiningRoomNight.Blue");

        Player.currentPlayer.GoToLocation("CastleMainHall");
    }

    public override void Activate()
    {
        // Because of the IsVisited guard, the chapter change and the queued cutscene happen only
        // once, and base.Activate runs after them on every visit.
        if (!Location.IsVisited) {
            Player.currentPlayer.CurrentChapter = 2;
            MainChannel.AddCutscene("Video/SnowstormFinal_?.ogv", "Game/Forest04/Sounds/122_SnowStorm.ogg", string.Empty, false);
            MainChannel.AddGoToLocation("CastleLane", Color.white);
        }
        base.Activate();
    }
}
