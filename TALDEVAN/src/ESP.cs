/*
 * Scans the loaded scene for interactables, sorts each into a kind by the prefix of its game
 * object's name, and draws a coloured text label at each one's screen position. Awake builds the
 * kind table from config entries. getReflectionFields must run before FindObjects for chest and
 * shop contents to be read. FindObjects, or Find, fills the list that drawESP walks on each GUI
 * pass. Kinds are filtered when drawing, not when scanning, and objects that match no prefix but
 * carry a PurchaseInteraction fall into a catch-all kind.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using RoR2;
using UnityEngine;

namespace TALDEVAN
{
    /// <summary>
    /// Finds the stage's interactables by the name of their game object, keeps them until the next
    /// scan, and draws a label for each enabled kind at its screen position.
    /// </summary>
    public class ESP : MonoBehaviour
    {
        /// <summary>
        /// One row of the kind table: the name prefixes that select it, the label text, and the
        /// config entries that switch it on, colour it and show item names.
        /// </summary>
        private class Kind
        {
            /// <summary>
            /// Ordinal prefixes of a game object's name; any one of them selects the kind.
            /// </summary>
            public string[] Keys;
            public string Label;
            public ConfigEntry<bool> Toggle;
            /// <summary>
            /// A group switch (shrines or portals) that must also be on; null when the kind belongs
            /// to no group.
            /// </summary>
            public ConfigEntry<bool> Master;
            /// <summary>Null for chests and temp chests, which have no colour of their own.</summary>
            public ConfigEntry<Color> Color;
            /// <summary>
            /// Null for kinds with no item line, so drawESP never draws one for them.
            /// </summary>
            public ConfigEntry<bool> ItemNames;

            /// <summary>
            /// Read on every draw, so config changes show without a rescan; e.g. with
            /// DrawShrinesToggle off, a shrine stays hidden whatever its own toggle says.
            /// </summary>
            public bool On => (Master == null || Master.Value) && Toggle.Value;
        }

        /// <summary>
        /// One scanned object with the kind it matched, the label resolved at scan time and the
        /// pickup it held then.
        /// </summary>
        private class Found
        {
            public GameObject Obj;
            public Kind Kind;
            public string Label;
            public PickupDef Pickup;
        }

        /// <summary>
        /// Rebuilt by FindObjects and read by drawESP; entries keep the GameObject references taken
        /// during the scan.
        /// </summary>
        private readonly List<Found> _found = new List<Found>();
        private Kind[] _kinds;
        /// <summary>
        /// Kept out of _kinds because its single empty key would prefix-match every name.
        /// </summary>
        private Kind _otherKind;
        /// <summary>
        /// Set by getReflectionFields; null until then, or when the game type has no field of that
        /// name, and then no pickup is read.
        /// </summary>
        private FieldInfo _chestPickupField;
        private FieldInfo _shopPickupField;

        private void Awake()
        {
            // First match wins: a longer name comes before its prefix (CombatTroop before Combat).
            _kinds = new[]
            {
                K("TempChest", "Temp Chest", config.DrawTempChestsToggle, null, config.ShowTempChestItemNames),
                K("Chest GoldChest CategoryChest Lockbox", "Chest", config.DrawChestsToggle, null, config.ShowChestItemNames),
                K("ShopTerminal", "Shop", config.DrawShopsToggle, config.ShopColor, config.ShowShopItemNames),
                K("Duplicator", "Printer", config.DrawPrintersToggle, config.PrinterColor, config.ShowPrinterItemNames),
                K("Scrapper", "Scrapper", config.DrawScrappersToggle, config.ScrapperColor),
                K("Teleporter LunarTeleporter", "Teleporter", config.DrawTeleportersToggle, config.TeleporterColor),
                K("DroneCombiner", "Drone Combiner", config.DrawDroneCombinersToggle, config.DroneCombinerColor),
                K("Drone", "Drone", config.DrawDronesToggle, config.DroneColor),
                K("Turret", "Turret", config.DrawDronesToggle, config.DroneColor),
                K("PressurePlate", "Pressure Plate", config.DrawPressurePlatesToggle, config.PressurePlateColor),
                K("VultureEgg", "Vulture Egg", config.DrawVultureEggsToggle, config.VultureEggColor),
                K("Barrel", "Barrel", config.DrawBarrelsToggle, config.BarrelColor),
                Shrine("ShrineBlood", "Shrine of Blood", config.DrawShrine_Blood, config.ColorShrine_Blood),
                Shrine("ShrineChance", "Shrine of Chance", config.DrawShrine_Chance, config.ColorShrine_Chance),
                Shrine("ShrineCombatTroop", "Combat Troop Shrine", config.DrawShrine_CombatTroop, config.ColorShrine_CombatTroop),
                Shrine("ShrineCombat", "Shrine of Combat", config.DrawShrine_Combat, config.ColorShrine_Combat),
                Shrine("ShrineGold", "Shrine of Gold", config.DrawShrine_Gold, config.ColorShrine_Gold),
                Shrine("ShrineMountain", "Shrine of the Mountain", config.DrawShrine_Mountain, config.ColorShrine_Mountain),
                Shrine("ShrineHealing", "Shrine of Healing", config.DrawShrine_Healing, config.ColorShrine_Healing),
                Shrine("ShrineCleanse", "Cleansing Pool", config.DrawShrine_Cleanse, config.ColorShrine_Cleanse),
                Shrine("ShrineHalcyon", "Halcyon Shrine", config.DrawShrine_Halcyon, config.ColorShrine_Halcyon),
                Shrine("ShrineRevive", "Revive Shrine", config.DrawShrine_Revive, config.ColorShrine_Revive),
                Shrine("ShrineOrder", "Shrine of Order", config.DrawShrine_Order, config.ColorShrine_Order),
                Shrine("ShrineRebirth", "Shrine of Rebirth", config.DrawShrine_Rebirth, config.ColorShrine_Rebirth),
                Shrine("ShrineCatastrophe", "Shrine of Catastrophe", config.DrawShrine_Catastrophe, config.ColorShrine_Catastrophe),
                Shrine("ShrineCompulsion", "Shrine of Compulsion", config.DrawShrine_Compulsion, config.ColorShrine_Compulsion),
                Shrine("ShrineDeath", "Shrine of Death", config.DrawShrine_Death, config.ColorShrine_Death),
                Shrine("ShrineDread", "Shrine of Dread", config.DrawShrine_Dread, config.ColorShrine_Dread),
                Altar("NewtAltar", "Newt Altar", config.DrawPortal_Newt, config.ColorPortal_Newt),
                Altar("GoldAltar", "Gold Altar", config.DrawPortal_Gold, config.ColorPortal_Gold),
                Altar("AccessNode", "Access Node", config.DrawPortal_Node, config.ColorPortal_Node),
                Altar("RitualGong", "Ritual Gong", config.DrawPortal_Gong, config.ColorPortal_Gong),
                Altar("RitualSconce", "Ritual Sconce", config.DrawPortal_Sconce, config.ColorPortal_Sconce),
                Altar("AncientSepulcher", "Ancient Sepulcher", config.DrawPortal_Sepulcher, config.ColorPortal_Sepulcher),
            };
            // The catch-all: any other purchasable, labelled with its own name.
            _otherKind = K("", null, config.DrawAllPurchaseInteractionsToggle, config.AllInteractionColor);
        }

        private static Kind K(string keys, string label, ConfigEntry<bool> toggle, ConfigEntry<Color> color,
            ConfigEntry<bool> itemNames = null, ConfigEntry<bool> master = null)
        {
            // Keys are split on single spaces, so "Teleporter LunarTeleporter" gives two prefixes
            // and "" gives one empty prefix.
            return new Kind { Keys = keys.Split(' '), Label = label, Toggle = toggle, Color = color, ItemNames = itemNames, Master = master };
        }

        private static Kind Shrine(string key, string label, ConfigEntry<bool> toggle, ConfigEntry<Color> color)
        {
            // Every shrine kind shares DrawShrinesToggle as its Master, as every altar kind shares
            // DrawPortalsToggle.
            return K(key, label, toggle, color, null, config.DrawShrinesToggle);
        }

        private static Kind Altar(string key, string label, ConfigEntry<bool> toggle, ConfigEntry<Color> color)
        {
            return K(key, label, toggle, color, null, config.DrawPortalsToggle);
        }

        /// <summary>
        /// The game keeps what a chest will drop and what a terminal sells in non-public fields.
        /// </summary>
        public void getReflectionFields()
        {
            const BindingFlags hidden = BindingFlags.Instance | BindingFlags.NonPublic;
            _chestPickupField = typeof(ChestBehavior).GetField("dropPickup", hidden);
            _shopPickupField = typeof(ShopTerminalBehavior).GetField("pickup", hidden);
        }

        /// <summary>
        /// Replaces the kept results with the interactables in the scene now; kinds switched off are
        /// kept too, so switching them on in the menu shows them at once.
        /// </summary>
        public void FindObjects()
        {
            // The previous stage's results are dropped before the new scan.
            _found.Clear();
            foreach (var obj in FindObjectsOfType<GameObject>())
            {
                // The first kind in array order wins: "DroneCombiner" is tested before "Drone", so
                // an object named DroneCombiner gets the combiner label, not the drone one.
                var kind = Array.Find(_kinds, k => Array.Exists(k.Keys, key => obj.name.StartsWith(key, StringComparison.Ordinal)));
                // Only objects that no prefix matched are checked for a PurchaseInteraction.
                if (kind == null && obj.GetComponent<PurchaseInteraction>() != null)
                    kind = _otherKind;
                // A null label (the catch-all) falls back to the object's own name; the pickup is
                // read once here and is not refreshed until the next scan.
                if (kind != null)
                    _found.Add(new Found { Obj = obj, Kind = kind, Label = kind.Label ?? obj.name, Pickup = PickupOf(obj) });
            }
        }

        /// <summary>A new stage: scan it.</summary>
        public void Find()
        {
            FindObjects();
        }

        private PickupDef PickupOf(GameObject obj)
        {
            // Chests are tried before shop terminals; with neither component, or with the field
            // unresolved, the result is null.
            var chest = obj.GetComponent<ChestBehavior>();
            if (chest != null)
                return (PickupDef)_chestPickupField?.GetValue(chest);
            var shop = obj.GetComponent<ShopTerminalBehavior>();
            return shop == null ? null : (PickupDef)_shopPickupField?.GetValue(shop);
        }

        public void drawESP()
        {
            // Without a main camera there is nothing to project onto, so nothing is drawn.
            var camera = Camera.main;
            if (camera == null)
                return;
            // A new style on each call picks up label size changes; DrawLabel sets the text colour
            // before each draw, so labels that share the style in one pass keep their own colours.
            var style = new GUIStyle { fontSize = config.LabelSize.Value };
            foreach (var found in _found)
            {
                if (!found.Kind.On)
                    continue;
                // z is the distance in front of the camera, so a point behind it has z at or below
                // zero and its x and y must not be used.
                var screen = camera.WorldToScreenPoint(found.Obj.transform.position);
                // Behind the camera.
                if (screen.z <= 0)
                    continue;
                // Screen y grows upwards, GUI y downwards.
                float x = screen.x, y = Screen.height - screen.y;
                // Kinds without a colour entry (chests, temp chests) draw in white.
                var color = found.Kind.Color?.Value ?? Color.white;
                // The alternative text replaces both the label and the item line.
                if (config.AltTextToggle.Value)
                {
                    DrawLabel(x, y, config.AltText.Value, color, style);
                    continue;
                }
                DrawLabel(x, y, found.Label, color, style);
                // The item line sits one font size plus 2 pixels lower, e.g. 16 pixels below at a
                // label size of 14; it needs both a pickup read at scan time and the kind's
                // item-name switch on, and that switch is null for most kinds.
                if (found.Pickup != null && found.Kind.ItemNames?.Value == true)
                    DrawLabel(x, y + style.fontSize + 2, found.Pickup.displayName, TierColor(found.Pickup), style);
            }
        }

        private static void DrawLabel(float x, float y, string text, Color color, GUIStyle style)
        {
            // Each label gets a box 300 pixels wide and twice the font size tall, with its
            // top-left corner at the object's point.
            float height = style.fontSize * 2;
            // The shadow is four black copies offset diagonally by s pixels, drawn first so the
            // coloured copy lands on top; s = 1 puts them at (x±1, y±1).
            if (config.DrawTextShadow.Value)
            {
                float s = config.TextShadowSize.Value;
                style.normal.textColor = Color.black;
                GUI.Label(new Rect(x - s, y - s, 300, height), text, style);
                GUI.Label(new Rect(x + s, y - s, 300, height), text, style);
                GUI.Label(new Rect(x - s, y + s, 300, height), text, style);
                GUI.Label(new Rect(x + s, y + s, 300, height), text, style);
            }
            // Set after the shadow pass, because the shared style still holds black from it.
            style.normal.textColor = color;
            GUI.Label(new Rect(x, y, 300, height), text, style);
        }

        private static Color TierColor(PickupDef pickup)
        {
            // Equipment is coloured only by whether it is lunar, and itemTier is ignored.
            if (pickup.isEquipment)
                return (pickup.isLunar ? config.Color_LunarEquipment : config.Color_Equipment).Value;
            var entry = pickup.itemTier switch
            {
                ItemTier.Tier1 => config.ColorTier_Common,
                ItemTier.Tier2 => config.ColorTier_Uncommon,
                ItemTier.Tier3 => config.ColorTier_Legendary,
                ItemTier.Boss => config.ColorTier_Boss,
                ItemTier.Lunar => config.ColorTier_Lunar,
                ItemTier.VoidTier1 => config.ColorTier_VoidCommon,
                ItemTier.VoidTier2 => config.ColorTier_VoidUncommon,
                ItemTier.VoidTier3 => config.ColorTier_VoidLegendary,
                ItemTier.VoidBoss => config.ColorTier_VoidBoss,
                ItemTier.Cursed => config.ColorTier_Cursed,
                ItemTier.Hex => config.ColorTier_Hex,
                ItemTier.Page => config.ColorTier_Page,
                ItemTier.FoodTier => config.ColorTier_FoodTier,
                _ => null,
            };
            // Tiers not listed fall back to white.
            return entry?.Value ?? Color.white;
        }
    }
}
