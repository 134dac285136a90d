/*
 * Holds fixed volume and pan levels and the resource paths of user-interface sound clips, grouped
 * by feature. GenericItemReward lists three clips for one kind of event.
 */
namespace HOGFramework.Constants
{
    public static class Sound
    {
        /// <summary>
        /// Volume runs from 0 for silence to 1 for full.
        /// </summary>
        public static class Volume
        {
            public const float Full = 1;
            public const float Silent = 0;
        }

        /// <summary>
        /// Pan runs from -1 for left through 0 for center to 1 for right.
        /// </summary>
        public static class Pan
        {
            public const float Center = 0;
            public const float Left = -1;
            public const float Right = 1;
        }
        
        public const string BBTAlert = "UI/Sounds/BBT_Alert.ogg";
    
        public const string MissPunishmentLock = "UI/Sounds/MissPunishment_Lock.ogg";
        public const string MissPunishmentUnlock = "UI/Sounds/MissPunishment_Unlock.ogg";
        public const string MissPunishmentClick = "UI/Sounds/Click.ogg";
    
        public const string InventoryOpening = "UI/Sounds/INVENTORY_Opening.ogg";
        public const string InventoryClosing = "UI/Sounds/INVENTORY_Closing.ogg";
        public const string InventoryTakeItem = "UI/Sounds/INVENTORY_select_Item_from_inventory.ogg";
        public const string InventoryReturnItem = "UI/Sounds/INVENTORY_return_item_to_inventory.ogg";
    
        /// <summary>
        /// Arrays cannot be const, so this is static readonly; only the reference is fixed, and its
        /// elements can still be changed by any caller.
        /// </summary>
        public static readonly string[] GenericItemReward = new string[] {
            "UI/Sounds/HOG_FROG_FoundITEM_1.ogg",
            "UI/Sounds/HOG_FROG_FoundITEM_2.ogg",
            "UI/Sounds/HOG_FROG_FoundITEM_3.ogg" };
    
        public const string HintUse = "UI/Sounds/HintUse.ogg";
        public const string HintReady = "UI/Sounds/HintReady.ogg";
        public const string ItemReward = "UI/Sounds/REWARD_ITEM_CONGRATULATIONS_POPUP_2.ogg";
    }
}
