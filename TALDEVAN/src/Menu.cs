/*
 * Draws the in-game settings window for the ESP overlay with Unity's immediate-mode GUI, editing
 * config entries directly so every change takes effect, and is persisted by the config system, as
 * soon as a control moves. DrawMenu is the entry point and must run during an OnGUI pass, because
 * GUI.Window and GUILayout calls only work there. MenuWindow lays out sections of toggles, and the
 * helper methods pair each toggle with a colour swatch. Clicking a swatch stores that colour's
 * entry in _colorToEdit, and DrawMenu then opens a second window with RGB sliders for it until
 * Close is pressed, the same swatch is clicked again or the menu is hidden.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace TALDEVAN;

public class Menu : MonoBehaviour
{
    /// <summary>
    /// Read by DrawMenu each frame; when false nothing is drawn.
    /// </summary>
    public bool showMenu = false;

    /// <summary>
    /// The colour entry the picker window is editing, or null when no picker is open; DrawMenu and
    /// ColorPickerWindow both depend on it.
    /// </summary>
    private ConfigEntry<Color> _colorToEdit;
    /// <summary>
    /// Caption for the picker window, built from the option title when a swatch is clicked.
    /// </summary>
    private string _colorPickerTitle;
    private Vector2 _scrollPosition;

    public void DrawMenu()
    {
        // Hiding the menu also drops any open picker, so it does not reappear when the menu is
        // shown again.
        if (!showMenu)
        {
            _colorToEdit = null;
            return;
        }

        // The main window and the picker use distinct IDs 0 and 1; Unity tracks windows by ID, so
        // sharing one would mix their state. The returned rect is stored so dragging persists
        // between frames.
        _mainRect = GUI.Window(0, _mainRect, MenuWindow, "ESP Settings");
        if (_colorToEdit != null)
            _colorPickerRect = GUI.Window(1, _colorPickerRect, ColorPickerWindow, _colorPickerTitle);
    }

    /// <summary>
    /// Runs inside GUI.Window; sections further down appear only while their parent toggle is on,
    /// so the scroll view keeps the long list reachable within the fixed 720-pixel window height.
    /// </summary>
    private void MenuWindow(int windowID)
    {
        // A 20-pixel strip across the top, made wide enough to cover any window width, acts as the
        // drag handle.
        GUI.DragWindow(new Rect(0, 0, 10000, 20));
        _scrollPosition = GUILayout.BeginScrollView(_scrollPosition);

        GUILayout.BeginVertical("box");
        GUILayout.Label("General Settings");
        GUILayout.Label($"Label Size: {config.LabelSize.Value}");
        // The float slider result is truncated to int, so a drag to 12.7 stores 12; the range is 8
        // to 80.
        config.LabelSize.Value = (int)GUILayout.HorizontalSlider(config.LabelSize.Value, 8, 80);

        config.AltTextToggle.Value = GUILayout.Toggle(config.AltTextToggle.Value, " Alternative Look");
        if (config.AltTextToggle.Value)
        {
            GUILayout.Label("Alt Text:");
            // Input is capped at one character.
            config.AltText.Value = GUILayout.TextField(config.AltText.Value, 1);
        }
        config.DrawTextShadow.Value = GUILayout.Toggle(config.DrawTextShadow.Value, " Text Shadow");
        GUILayout.EndVertical();

        GUILayout.BeginVertical("box");
        GUILayout.Label("Main Toggles");

        config.DrawChestsToggle.Value = GUILayout.Toggle(config.DrawChestsToggle.Value, " Chests");
        if (config.DrawChestsToggle.Value) IndentedToggle(config.ShowChestItemNames, "Show Item Names");

        config.DrawTempChestsToggle.Value = GUILayout.Toggle(config.DrawTempChestsToggle.Value, " Temp Chests");
        if (config.DrawTempChestsToggle.Value) IndentedToggle(config.ShowTempChestItemNames, "Show Item Names");

        DrawColorOption("Shops", config.DrawShopsToggle, config.ShopColor);
        if (config.DrawShopsToggle.Value) IndentedToggle(config.ShowShopItemNames, "Show Item Names");

        GUILayout.BeginVertical();
        DrawColorOption("Printers", config.DrawPrintersToggle, config.PrinterColor);
        if (config.DrawPrintersToggle.Value) IndentedToggle(config.ShowPrinterItemNames, "Show Item Names");
        GUILayout.EndVertical();

        DrawColorOption("Scrappers", config.DrawScrappersToggle, config.ScrapperColor);
        DrawColorOption("Teleporters", config.DrawTeleportersToggle, config.TeleporterColor);
        DrawColorOption("Drones & Turrets", config.DrawDronesToggle, config.DroneColor);
        DrawColorOption("Drone Combiners", config.DrawDroneCombinersToggle, config.DroneCombinerColor);

        config.DrawShrinesToggle.Value = GUILayout.Toggle(config.DrawShrinesToggle.Value, " Shrines");
        config.DrawPortalsToggle.Value = GUILayout.Toggle(config.DrawPortalsToggle.Value, " Altars");

        DrawColorOption("Pressure Plates", config.DrawPressurePlatesToggle, config.PressurePlateColor);
        DrawColorOption("Vulture Eggs", config.DrawVultureEggsToggle, config.VultureEggColor);
        DrawColorOption("Barrels", config.DrawBarrelsToggle, config.BarrelColor);
        DrawColorOption("All Other Interactions", config.DrawAllPurchaseInteractionsToggle, config.AllInteractionColor);
        GUILayout.EndVertical();

        // Shown when any of the four item-name flags is set, even if the parent toggle that
        // exposes that flag is currently off.
        if (config.ShowChestItemNames.Value || config.ShowTempChestItemNames.Value || config.ShowPrinterItemNames.Value || config.ShowShopItemNames.Value)
        {
            GUILayout.BeginVertical("box");
            GUILayout.Label("Item & Equipment Colors");
            DrawColorOption("Common", config.ColorTier_Common);
            DrawColorOption("Uncommon", config.ColorTier_Uncommon);
            DrawColorOption("Legendary", config.ColorTier_Legendary);
            DrawColorOption("Boss", config.ColorTier_Boss);
            DrawColorOption("Lunar", config.ColorTier_Lunar);
            DrawColorOption("Void Common", config.ColorTier_VoidCommon);
            DrawColorOption("Void Uncommon", config.ColorTier_VoidUncommon);
            DrawColorOption("Void Legendary", config.ColorTier_VoidLegendary);
            DrawColorOption("Void Boss", config.ColorTier_VoidBoss);
            DrawColorOption("Equipment", config.Color_Equipment);
            DrawColorOption("Lunar Equipment", config.Color_LunarEquipment);
            DrawColorOption("Cursed", config.ColorTier_Cursed);
            DrawColorOption("Hex", config.ColorTier_Hex);
            DrawColorOption("Page", config.ColorTier_Page);
            DrawColorOption("Food", config.ColorTier_FoodTier);
            GUILayout.EndVertical();
        }

        // Per-shrine options are listed only while the shrine master toggle is on.
        if (config.DrawShrinesToggle.Value)
        {
            GUILayout.BeginVertical("box");
            GUILayout.Label("Shrine Settings");
            DrawSubColorOption("Shrine of Blood", config.DrawShrine_Blood,      config.ColorShrine_Blood);
            DrawSubColorOption("Shrine of Chance", config.DrawShrine_Chance,     config.ColorShrine_Chance);
            DrawSubColorOption("Shrine of Combat", config.DrawShrine_Combat,     config.ColorShrine_Combat);
            DrawSubColorOption("Shrine of Gold",   config.DrawShrine_Gold,       config.ColorShrine_Gold);
            DrawSubColorOption("Shrine of the Mountain", config.DrawShrine_Mountain, config.ColorShrine_Mountain);
            DrawSubColorOption("Shrine of Healing",config.DrawShrine_Healing,    config.ColorShrine_Healing);
            DrawSubColorOption("Cleansing Pool",   config.DrawShrine_Cleanse,    config.ColorShrine_Cleanse);
            DrawSubColorOption("Halcyon Shrine",   config.DrawShrine_Halcyon,    config.ColorShrine_Halcyon);
            DrawSubColorOption("Revive Shrine",    config.DrawShrine_Revive,     config.ColorShrine_Revive);
            DrawSubColorOption("Shrine of Order",  config.DrawShrine_Order,      config.ColorShrine_Order);
            DrawSubColorOption("Shrine of Rebirth",config.DrawShrine_Rebirth,    config.ColorShrine_Rebirth);
            DrawSubColorOption("Shrine of Catastrophe", config.DrawShrine_Catastrophe, config.ColorShrine_Catastrophe);
            DrawSubColorOption("Combat Troop Shrine", config.DrawShrine_CombatTroop, config.ColorShrine_CombatTroop);
            DrawSubColorOption("Shrine of Compulsion", config.DrawShrine_Compulsion, config.ColorShrine_Compulsion);
            DrawSubColorOption("Shrine of Death",   config.DrawShrine_Death,       config.ColorShrine_Death);
            DrawSubColorOption("Shrine of Dread",   config.DrawShrine_Dread,       config.ColorShrine_Dread);
            GUILayout.EndVertical();
        }

        if (config.DrawPortalsToggle.Value)
        {
            GUILayout.BeginVertical("box");
            GUILayout.Label("Altar Settings");
            DrawSubColorOption("Newt Altar",      config.DrawPortal_Newt,      config.ColorPortal_Newt);
            DrawSubColorOption("Gold Altar",      config.DrawPortal_Gold,      config.ColorPortal_Gold);
            DrawSubColorOption("Access Node",     config.DrawPortal_Node,      config.ColorPortal_Node);
            DrawSubColorOption("Ritual Gong",     config.DrawPortal_Gong,      config.ColorPortal_Gong);
            DrawSubColorOption("Ritual Sconce",   config.DrawPortal_Sconce,    config.ColorPortal_Sconce);
            DrawSubColorOption("Ancient Sepulcher", config.DrawPortal_Sepulcher, config.ColorPortal_Sepulcher);
            GUILayout.EndVertical();
        }

        GUILayout.EndScrollView();
    }

    /// <summary>
    /// Same as a plain toggle but shifted 20 pixels right to read as a child of the option above
    /// it.
    /// </summary>
    private void IndentedToggle(ConfigEntry<bool> toggle, string text)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Space(20);
        toggle.Value = GUILayout.Toggle(toggle.Value, text);
        GUILayout.EndHorizontal();
    }

    private Rect _mainRect = new(40, 40, 360, 720);
    /// <summary>
    /// Starts at x 410, just right of the main window, which spans x 40 to 400.
    /// </summary>
    private Rect _colorPickerRect = new(410, 40, 250, 180);

    /// <summary>
    /// Edits only red, green and blue; alpha is carried over unchanged from the stored colour.
    /// </summary>
    private void ColorPickerWindow(int windowID)
    {
        GUI.DragWindow(new Rect(0, 0, 10000, 20));
        // Guards against the selection having been cleared between DrawMenu's check and this
        // callback.
        if (_colorToEdit == null) return;

        var current = _colorToEdit.Value;

        // Each GUI.color tint colours the label and slider that follow it, so each channel's
        // controls show in that channel's colour.
        GUI.color = Color.red;
        GUILayout.Label($"R: {current.r:F2}");
        current.r = GUILayout.HorizontalSlider(current.r, 0f, 1f);

        GUI.color = Color.green;
        GUILayout.Label($"G: {current.g:F2}");
        current.g = GUILayout.HorizontalSlider(current.g, 0f, 1f);

        GUI.color = Color.blue;
        GUILayout.Label($"B: {current.b:F2}");
        current.b = GUILayout.HorizontalSlider(current.b, 0f, 1f);

        GUI.color = Color.white; // reset tint

        // Written back every time the window is drawn, whether or not a slider moved, so the entry
        // always holds the slider values.
        _colorToEdit.Value = current;

        // Clearing the selection stops DrawMenu from drawing the picker on the next frame.
        if (GUILayout.Button("Close"))
            _colorToEdit = null;
    }

    /// <summary>
    /// Swatch is shown only while the toggle is on, so a disabled option's colour cannot be opened
    /// for editing.
    /// </summary>
    private void DrawColorOption(string title, ConfigEntry<bool> toggle, ConfigEntry<Color> color)
    {
        GUILayout.BeginHorizontal();
        // ExpandWidth pushes the swatch to the right edge of the row.
        toggle.Value = GUILayout.Toggle(toggle.Value, " " + title, GUILayout.ExpandWidth(true));
        if (toggle.Value)
        {
            ColorButton(color, title);
        }
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Overload without a toggle: the swatch is always shown, used for the item tier colours that
    /// have no enable flag.
    /// </summary>
    private void DrawColorOption(string title, ConfigEntry<Color> color)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(" " + title, GUILayout.ExpandWidth(true));
        ColorButton(color, title);
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Indented variant used for per-shrine and per-altar rows beneath their master toggle.
    /// </summary>
    private void DrawSubColorOption(string title, ConfigEntry<bool> toggle, ConfigEntry<Color> color)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Space(20);
        toggle.Value = GUILayout.Toggle(toggle.Value, " " + title, GUILayout.ExpandWidth(true));
        if (toggle.Value)
        {
            ColorButton(color, title);
        }
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Draws a blank button filled with the current colour as a swatch, and toggles the picker for
    /// that entry when clicked.
    /// </summary>
    private void ColorButton(ConfigEntry<Color> color, string title)
    {
        // Saved so the swatch colour does not leak into controls drawn after this one.
        var previousBackground = GUI.backgroundColor;

        GUI.backgroundColor = color.Value;
        if (GUILayout.Button("", GUILayout.Width(40), GUILayout.Height(18)))
        {
            // Compared by reference: clicking the swatch whose entry is already open closes the
            // picker, while clicking another retargets it. For example, clicking the Shops swatch
            // opens a picker titled "Shops Color".
            if (_colorToEdit == color)
            {
                _colorToEdit = null;
            }
            else
            {
                _colorToEdit = color;
                _colorPickerTitle = title + " Color";
            }
        }
        GUI.backgroundColor = previousBackground;
    }
}
