// Stand-in for the game's types the mod uses: the stage with its start event, and plain data holders
// for purchasable interactables, what a chest drops or a shop terminal sells, and item tiers.
using System;
using UnityEngine;

namespace RoR2
{
    public class Stage : MonoBehaviour
    {
        public static event Action<Stage> onStageStartGlobal;

        private void Start()
        {
            onStageStartGlobal?.Invoke(this);
        }
    }

    public class PurchaseInteraction : MonoBehaviour
    {
    }

    public class ChestBehavior : MonoBehaviour
    {
        internal PickupDef dropPickup;
    }

    public class ShopTerminalBehavior : MonoBehaviour
    {
        internal PickupDef pickup;
    }

    public class PickupDef
    {
        public string displayName;
        public ItemTier itemTier;
        public bool isEquipment;
        public bool isLunar;
    }

    public enum ItemTier
    {
        Tier1, Tier2, Tier3, Lunar, Boss, VoidTier1, VoidTier2, VoidTier3, VoidBoss, Cursed, Hex, Page, FoodTier, NoTier
    }
}
