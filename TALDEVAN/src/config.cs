/*
 * Declares every user setting of the plugin as a static BepInEx config entry and binds them all,
 * with defaults, to one config file in a single Init call. Main calls Init at the start of Awake,
 * before it adds the Menu and ESP components, so the entries exist before those components run.
 * Main then reads the two keybind entries every frame and saves the file whenever the menu is
 * toggled. Each entry is identified by its section and key strings, and those strings are what the
 * file stores.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace TALDEVAN
{
    /// <summary>
    /// All members are static, so callers use config.Name directly and never need an instance.
    /// Every field stays null until Init has run.
    /// </summary>
    public class config
    {
        /// <summary>
        /// Holds the ConfigFile passed to Init. Main calls Save on it whenever the menu is toggled,
        /// which writes the current values of all bound entries back to disk.
        /// </summary>
        public static ConfigFile configFile;

        // --- KEYBINDS ---
        public static ConfigEntry<KeyCode> ToggleEspKey;
        /// <summary>
        /// Main.Update checks this entry with Input.GetKeyDown every frame and reads Value each
        /// time, so a new key takes effect on the next frame without a restart.
        /// </summary>
        public static ConfigEntry<KeyCode> ToggleMenuKey;

        // --- GENERAL ---
        public static ConfigEntry<int> LabelSize;
        /// <summary>
        /// When true, labels are meant to be replaced by the AltText string below. The pair is read
        /// together, so the text has no effect while this toggle is false.
        /// </summary>
        public static ConfigEntry<bool> AltTextToggle;
        public static ConfigEntry<string> AltText;

        // --- MAIN TOGGLES ---
        public static ConfigEntry<bool> DrawTextShadow;
        /// <summary>
        /// Float thickness that pairs with DrawTextShadow. Init sets no acceptable range, so any
        /// stored value, including zero or a negative number, loads as it stands.
        /// </summary>
        public static ConfigEntry<float> TextShadowSize;
        public static ConfigEntry<bool> DrawChestsToggle;
        public static ConfigEntry<bool> ShowChestItemNames;
        public static ConfigEntry<bool> DrawTempChestsToggle;
        public static ConfigEntry<bool> ShowTempChestItemNames;
        public static ConfigEntry<bool> DrawShopsToggle;
        public static ConfigEntry<bool> ShowShopItemNames;
        public static ConfigEntry<bool> DrawScrappersToggle;
        public static ConfigEntry<bool> DrawPrintersToggle;
        public static ConfigEntry<bool> ShowPrinterItemNames;
        public static ConfigEntry<bool> DrawTeleportersToggle;
        public static ConfigEntry<bool> DrawDronesToggle;
        public static ConfigEntry<bool> DrawDroneCombinersToggle;
        public static ConfigEntry<bool> DrawPressurePlatesToggle;
        public static ConfigEntry<bool> DrawVultureEggsToggle;
        public static ConfigEntry<bool> DrawShrinesToggle;
        public static ConfigEntry<bool> DrawPortalsToggle;
        public static ConfigEntry<bool> DrawBarrelsToggle;
        /// <summary>
        /// Catch-all toggle that defaults to false in Init, together with drones and barrels. These
        /// three main toggles start off while all the others start on.
        /// </summary>
        public static ConfigEntry<bool> DrawAllPurchaseInteractionsToggle;

        // --- COLORS: GENERAL ---
        public static ConfigEntry<Color> ShopColor;
        public static ConfigEntry<Color> TeleporterColor;
        public static ConfigEntry<Color> ScrapperColor;
        public static ConfigEntry<Color> PrinterColor;
        public static ConfigEntry<Color> DroneColor;
        public static ConfigEntry<Color> DroneCombinerColor;
        public static ConfigEntry<Color> PressurePlateColor;
        public static ConfigEntry<Color> VultureEggColor;
        public static ConfigEntry<Color> BarrelColor;
        /// <summary>
        /// Colour used for the catch-all interactions toggle. Its default is Color.gray, the same
        /// as DroneColor, but the two are bound separately, so changing one leaves the other alone.
        /// </summary>
        public static ConfigEntry<Color> AllInteractionColor;

        // --- COLORS: ITEM TIERS ---
        public static ConfigEntry<Color> ColorTier_Common;
        public static ConfigEntry<Color> ColorTier_Uncommon;
        public static ConfigEntry<Color> ColorTier_Legendary;
        public static ConfigEntry<Color> ColorTier_Boss;
        public static ConfigEntry<Color> ColorTier_Lunar;
        public static ConfigEntry<Color> ColorTier_VoidCommon;
        public static ConfigEntry<Color> ColorTier_VoidUncommon;
        public static ConfigEntry<Color> ColorTier_VoidLegendary;
        public static ConfigEntry<Color> ColorTier_VoidBoss;
        public static ConfigEntry<Color> Color_Equipment;
        /// <summary>
        /// Equipment colours sit in the same config section as the item tiers, though they are
        /// separate entries and can be set independently.
        /// </summary>
        public static ConfigEntry<Color> Color_LunarEquipment;

        // --- COLORS: ADDITIONAL TIERS ---
        public static ConfigEntry<Color> ColorTier_Cursed;
        public static ConfigEntry<Color> ColorTier_Hex;
        public static ConfigEntry<Color> ColorTier_Page;
        public static ConfigEntry<Color> ColorTier_FoodTier;

        // --- COLORS: SHRINES ---
        public static ConfigEntry<bool> DrawShrine_Blood;
        /// <summary>
        /// Each shrine has a show flag paired with a colour, and every pair lives in the "5. Shrine
        /// Settings" section. Adding a shrine means declaring both fields here and binding both in
        /// Init.
        /// </summary>
        public static ConfigEntry<Color> ColorShrine_Blood;
        public static ConfigEntry<bool> DrawShrine_Chance;
        public static ConfigEntry<Color> ColorShrine_Chance;
        public static ConfigEntry<bool> DrawShrine_Combat;
        public static ConfigEntry<Color> ColorShrine_Combat;
        public static ConfigEntry<bool> DrawShrine_Gold;
        public static ConfigEntry<Color> ColorShrine_Gold;
        public static ConfigEntry<bool> DrawShrine_Mountain;
        public static ConfigEntry<Color> ColorShrine_Mountain;
        public static ConfigEntry<bool> DrawShrine_Healing;
        public static ConfigEntry<Color> ColorShrine_Healing;
        public static ConfigEntry<bool> DrawShrine_Cleanse;
        public static ConfigEntry<Color> ColorShrine_Cleanse;
        public static ConfigEntry<bool> DrawShrine_Halcyon;
        public static ConfigEntry<Color> ColorShrine_Halcyon;
        public static ConfigEntry<bool> DrawShrine_Revive;
        public static ConfigEntry<Color> ColorShrine_Revive;
        public static ConfigEntry<bool> DrawShrine_Order;
        public static ConfigEntry<Color> ColorShrine_Order;
        public static ConfigEntry<bool> DrawShrine_Rebirth;
        public static ConfigEntry<Color> ColorShrine_Rebirth;
        public static ConfigEntry<bool> DrawShrine_Catastrophe;
        public static ConfigEntry<Color> ColorShrine_Catastrophe;
        public static ConfigEntry<bool> DrawShrine_CombatTroop;
        public static ConfigEntry<Color> ColorShrine_CombatTroop;
        public static ConfigEntry<bool> DrawShrine_Compulsion;
        public static ConfigEntry<Color> ColorShrine_Compulsion;
        public static ConfigEntry<bool> DrawShrine_Death;
        public static ConfigEntry<Color> ColorShrine_Death;
        public static ConfigEntry<bool> DrawShrine_Dread;
        public static ConfigEntry<Color> ColorShrine_Dread;

        // --- COLORS: ALTARS ---
        public static ConfigEntry<bool> DrawPortal_Newt;
        /// <summary>
        /// Altars follow the same show-flag and colour pattern as shrines, but under the "6. Altar
        /// Settings" section.
        /// </summary>
        public static ConfigEntry<Color> ColorPortal_Newt;
        public static ConfigEntry<bool> DrawPortal_Gold;
        public static ConfigEntry<Color> ColorPortal_Gold;
        public static ConfigEntry<bool> DrawPortal_Node;
        public static ConfigEntry<Color> ColorPortal_Node;
        public static ConfigEntry<bool> DrawPortal_Gong;
        public static ConfigEntry<Color> ColorPortal_Gong;
        public static ConfigEntry<bool> DrawPortal_Sconce;
        public static ConfigEntry<Color> ColorPortal_Sconce;
        public static ConfigEntry<bool> DrawPortal_Sepulcher;
        public static ConfigEntry<Color> ColorPortal_Sepulcher;

        /// <summary>
        /// Calls Bind once per field. For each section and key pair, BepInEx returns an entry whose
        /// Value comes from the file if it is already stored there, and from the given default
        /// otherwise. This must run before anything reads a field. Renaming a section or key string
        /// creates a new entry, so a value the user saved under the old name is no longer read.
        /// </summary>
        public static void Init(ConfigFile file)
        {
            // The file is stored before any binding so that configFile is set as soon as Init
            // begins. Main later relies on it for Save.
            configFile = file;

            // --- KEYBINDS ---
            ToggleEspKey = file.Bind("1. Keybinds", "Toggle ESP", KeyCode.F2, "Key to toggle the ESP on/off.");
            // The default is F3 and the ESP toggle's default is F2. Both keys are checked
            // independently in Main.Update, so if they are bound to the same key, one press flips
            // both.
            ToggleMenuKey = file.Bind("1. Keybinds", "Toggle Menu", KeyCode.F3, "Key to toggle the settings menu on/off.");

            // --- GENERAL ---
            LabelSize = file.Bind("2. General", "Label Size", 12, "Font size for the labels.");
            // The numeric prefix on each section name, from "1." to "7.", gives the sections a
            // fixed order whenever they are sorted by name.
            AltTextToggle = file.Bind("2. General", "Alternative Look", false, "Replaces all labels with a single character for a cleaner look.");
            // Init sets no length limit or acceptable values on this string entry. Whatever text
            // is stored, of any length, is what readers of AltText get.
            AltText = file.Bind("2. General", "Alternative Text", "+", "The character to use for the Alternative Look.");
            DrawTextShadow = file.Bind("2. General", "Text Shadow", true, "Draw a shadow behind text for better readability.");
            // The default shadow thickness is 1.5. As with LabelSize, which defaults to 12, no
            // range is enforced here.
            TextShadowSize = file.Bind("2. General", "Text Shadow Size", 1.5f, "How thick the shadow is around the text.");

            // --- TOGGLES ---
            DrawChestsToggle = file.Bind("3. Main Toggles", "Chests", true);
            // Entries bound without a description string get no explanatory comment in the file,
            // unlike the keybind and general entries above.
            ShowChestItemNames = file.Bind("3. Main Toggles", "Show Chest Item Names", true);
            DrawTempChestsToggle = file.Bind("3. Main Toggles", "Temp Chests", true);
            ShowTempChestItemNames = file.Bind("3. Main Toggles", "Show Temp Chest Item Names", true);
            DrawShopsToggle = file.Bind("3. Main Toggles", "Shops", true);
            ShowShopItemNames = file.Bind("3. Main Toggles", "Show Shop Item Names", true);
            DrawPrintersToggle = file.Bind("3. Main Toggles", "Printers", true);
            ShowPrinterItemNames = file.Bind("3. Main Toggles", "Show Printer Item Names", true);
            DrawScrappersToggle = file.Bind("3. Main Toggles", "Scrappers", true);
            DrawTeleportersToggle = file.Bind("3. Main Toggles", "Teleporters", true);
            // Drones and turrets default to off, unlike the neighbouring toggles.
            DrawDronesToggle = file.Bind("3. Main Toggles", "Drones & Turrets", false);
            DrawDroneCombinersToggle = file.Bind("3. Main Toggles", "Drone Combiners", true);
            DrawPressurePlatesToggle = file.Bind("3. Main Toggles", "Pressure Plates", true);
            DrawVultureEggsToggle = file.Bind("3. Main Toggles", "Vulture Eggs", true);
            DrawShrinesToggle = file.Bind("3. Main Toggles", "Shrines", true);
            DrawPortalsToggle = file.Bind("3. Main Toggles", "Altars", true);
            DrawBarrelsToggle = file.Bind("3. Main Toggles", "Barrels", false);
            DrawAllPurchaseInteractionsToggle = file.Bind("3. Main Toggles", "All Other Interactions", false);

            // --- COLORS: ITEM TIERS ---
            ColorTier_Common = file.Bind("4. Item & Equipment Colors", "Common (White)", Color.white);
            ColorTier_Uncommon = file.Bind("4. Item & Equipment Colors", "Uncommon (Green)", Color.green);
            ColorTier_Legendary = file.Bind("4. Item & Equipment Colors", "Legendary (Red)", Color.red);
            ColorTier_Boss = file.Bind("4. Item & Equipment Colors", "Boss (Yellow)", Color.yellow);
            ColorTier_Lunar = file.Bind("4. Item & Equipment Colors", "Lunar (Blue)", Color.cyan);
            // The three-argument Color constructor leaves alpha at 1, so these custom defaults are
            // fully opaque, just like the named colours such as Color.white.
            ColorTier_VoidCommon = file.Bind("4. Item & Equipment Colors", "Void Common", new Color(0.988f, 0.725f, 0.925f));
            ColorTier_VoidUncommon = file.Bind("4. Item & Equipment Colors", "Void Uncommon", new Color(0.776f, 0.470f, 0.705f));
            ColorTier_VoidLegendary = file.Bind("4. Item & Equipment Colors", "Void Legendary", new Color(0.584f, 0.043f, 0.458f));
            // Void Boss defaults to exactly the same RGB as Void Legendary (0.584, 0.043, 0.458).
            // The two stay separate entries, so a user can tell them apart by editing either one.
            ColorTier_VoidBoss = file.Bind("4. Item & Equipment Colors", "Void Boss", new Color(0.584f, 0.043f, 0.458f));
            Color_Equipment = file.Bind("4. Item & Equipment Colors", "Equipment (Orange)", new Color(1f, 0.5f, 0f));
            // The default is Color.cyan, which is identical to the Lunar tier default, even though
            // its key says "Blue".
            Color_LunarEquipment = file.Bind("4. Item & Equipment Colors", "Lunar Equipment (Blue)", Color.cyan);

            // --- COLORS: ADDITIONAL TIERS ---
            ColorTier_Cursed = file.Bind("4. Item & Equipment Colors", "Cursed (Purple)", new Color(0.7f, 0.2f, 0.9f));
            ColorTier_Hex = file.Bind("4. Item & Equipment Colors", "Hex (Dark Red)", new Color(0.85f, 0.15f, 0.15f));
            ColorTier_Page = file.Bind("4. Item & Equipment Colors", "Page (Gold/Tan)", new Color(0.95f, 0.85f, 0.5f));
            // The additional tiers are bound into the same "4. Item & Equipment Colors" section as
            // the standard tiers, so they appear alongside them.
            ColorTier_FoodTier = file.Bind("4. Item & Equipment Colors", "Food Tier (Orange)", new Color(1f, 0.6f, 0.2f));

            // --- COLORS: SHRINES ---
            DrawShrine_Blood = file.Bind("5. Shrine Settings", "Show Shrine of Blood", true);
            ColorShrine_Blood = file.Bind("5. Shrine Settings", "Color Shrine of Blood", Color.red);
            DrawShrine_Chance = file.Bind("5. Shrine Settings", "Show Shrine of Chance", true);
            ColorShrine_Chance = file.Bind("5. Shrine Settings", "Color Shrine of Chance", Color.yellow);
            DrawShrine_Combat = file.Bind("5. Shrine Settings", "Show Shrine of Combat", true);
            // Shrine of Combat and Combat Troop Shrine share the default (1, 0.5, 0.2) but use
            // separate keys, so each can be recoloured on its own.
            ColorShrine_Combat = file.Bind("5. Shrine Settings", "Color Shrine of Combat", new Color(1f, 0.5f, 0.2f));
            DrawShrine_Gold = file.Bind("5. Shrine Settings", "Show Shrine of Gold", true);
            ColorShrine_Gold = file.Bind("5. Shrine Settings", "Color Shrine of Gold", new Color(0.9f, 0.8f, 0.3f));
            DrawShrine_Mountain = file.Bind("5. Shrine Settings", "Show Shrine of the Mountain", true);
            ColorShrine_Mountain = file.Bind("5. Shrine Settings", "Color Shrine of the Mountain", new Color(0.7f, 0.7f, 0.7f));
            DrawShrine_Healing = file.Bind("5. Shrine Settings", "Show Shrine of Healing", true);
            ColorShrine_Healing = file.Bind("5. Shrine Settings", "Color Shrine of Healing", new Color(0.4f, 0.9f, 0.4f));
            DrawShrine_Cleanse = file.Bind("5. Shrine Settings", "Show Cleansing Pool", true);
            ColorShrine_Cleanse = file.Bind("5. Shrine Settings", "Color Cleansing Pool", Color.white);
            DrawShrine_Halcyon = file.Bind("5. Shrine Settings", "Show Halcyon Shrine", true);
            ColorShrine_Halcyon = file.Bind("5. Shrine Settings", "Color Halcyon Shrine", new Color(0.2f, 0.9f, 0.7f));
            DrawShrine_Revive = file.Bind("5. Shrine Settings", "Show Revive Shrine", true);
            // The Revive Shrine default matches the Halcyon Shrine colour (0.2, 0.9, 0.7). Because
            // each is its own entry, changing one does not affect the other.
            ColorShrine_Revive = file.Bind("5. Shrine Settings", "Color Revive Shrine", new Color(0.2f, 0.9f, 0.7f));
            DrawShrine_Order = file.Bind("5. Shrine Settings", "Show Shrine of Order", true);
            ColorShrine_Order = file.Bind("5. Shrine Settings", "Color Shrine of Order", Color.cyan);
            DrawShrine_Rebirth = file.Bind("5. Shrine Settings", "Show Shrine of Rebirth", true);
            ColorShrine_Rebirth = file.Bind("5. Shrine Settings", "Color Shrine of Rebirth", Color.magenta);
            DrawShrine_Catastrophe = file.Bind("5. Shrine Settings", "Show Shrine of Catastrophe", true);
            ColorShrine_Catastrophe = file.Bind("5. Shrine Settings", "Color Shrine of Catastrophe", Color.red);
            DrawShrine_CombatTroop = file.Bind("5. Shrine Settings", "Show Combat Troop Shrine", true);
            ColorShrine_CombatTroop = file.Bind("5. Shrine Settings", "Color Combat Troop Shrine", new Color(1f, 0.5f, 0.2f));
            DrawShrine_Compulsion = file.Bind("5. Shrine Settings", "Show Shrine of Compulsion", true);
            ColorShrine_Compulsion = file.Bind("5. Shrine Settings", "Color Shrine of Compulsion", new Color(0.6f, 0.2f, 0.8f));
            DrawShrine_Death = file.Bind("5. Shrine Settings", "Show Shrine of Death", true);
            // Color.black is opaque black. It is the only shrine default with all three channels
            // at zero.
            ColorShrine_Death = file.Bind("5. Shrine Settings", "Color Shrine of Death", Color.black);
            DrawShrine_Dread = file.Bind("5. Shrine Settings", "Show Shrine of Dread", true);
            ColorShrine_Dread = file.Bind("5. Shrine Settings", "Color Shrine of Dread", new Color(0.5f, 0f, 0.5f));

            // --- COLORS: ALTARS ---
            DrawPortal_Newt = file.Bind("6. Altar Settings", "Show Newt Altar", true);
            ColorPortal_Newt = file.Bind("6. Altar Settings", "Color Newt Altar", Color.cyan);
            DrawPortal_Gold = file.Bind("6. Altar Settings", "Show Gold Altar", true);
            ColorPortal_Gold = file.Bind("6. Altar Settings", "Color Gold Altar", new Color(0.9f, 0.8f, 0.3f));
            DrawPortal_Node = file.Bind("6. Altar Settings", "Show Access Node", true);
            // The Access Node default is a dark brownish tone, set by its explicit RGB values of
            // 0.4, 0.298 and 0.294.
            ColorPortal_Node = file.Bind("6. Altar Settings", "Color Access Node", new Color(0.4f, 0.298f, 0.294f));
            DrawPortal_Gong = file.Bind("6. Altar Settings", "Show Ritual Gong", true);
            ColorPortal_Gong = file.Bind("6. Altar Settings", "Color Ritual Gong", new Color(0.85f, 0.75f, 0.2f));
            DrawPortal_Sconce = file.Bind("6. Altar Settings", "Show Ritual Sconce", true);
            ColorPortal_Sconce = file.Bind("6. Altar Settings", "Color Ritual Sconce", new Color(1f, 0.45f, 0.1f));
            DrawPortal_Sepulcher = file.Bind("6. Altar Settings", "Show Ancient Sepulcher", true);
            ColorPortal_Sepulcher = file.Bind("6. Altar Settings", "Color Ancient Sepulcher", new Color(0.7f, 0.2f, 0.9f));

            // The generic colours are declared near the top of the class but bound last. Binding
            // order here affects nothing about where they are stored, because each entry's place
            // in the file comes from its section string, "7. Generic Colors".
            ShopColor = file.Bind("7. Generic Colors", "Shop", new Color(0f, 0.5f, 1f));
            PrinterColor = file.Bind("7. Generic Colors", "Printer", new Color(0.8f, 0.8f, 0f));
            // Scrapper and Drone Combiner both default to Color.yellow, which is also the Boss
            // tier and Chance shrine default. The keys are distinct, so there is no conflict
            // between them.
            ScrapperColor = file.Bind("7. Generic Colors", "Scrapper", Color.yellow);
            TeleporterColor = file.Bind("7. Generic Colors", "Teleporter", Color.red);
            DroneColor = file.Bind("7. Generic Colors", "Drones & Turrets", Color.gray);
            DroneCombinerColor = file.Bind("7. Generic Colors", "Drone Combiners", Color.yellow);
            PressurePlateColor = file.Bind("7. Generic Colors", "Pressure Plates", new Color(1f, 0.5882353f, 0.7490196f));
            VultureEggColor = file.Bind("7. Generic Colors", "Vulture Eggs", new Color(0.086f, 0.502f, 0.541f));
            BarrelColor = file.Bind("7. Generic Colors", "Barrels", new Color(0.4078431f, 0.5411765f, 0.5607843f));
            // This is the final bind. Every field declared above is assigned by the time Init
            // returns, so no entry is left null for Menu, ESP or Main.
            AllInteractionColor = file.Bind("7. Generic Colors", "All Other Interactions", Color.gray);
        }
    }
}
