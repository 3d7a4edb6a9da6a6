using BepInEx;
using RoR2;
using UnityEngine;

namespace TALDEVAN
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class Main : BaseUnityPlugin
    {
        public const string PluginGUID = "Valnetro.ESP";
        public const string PluginAuthor = "Valnetro";
        public const string PluginName = "ESP";
        public const string PluginVersion = "1.2.6";

        private ESP esp;
        private Menu menu;
        private bool espEnabled = false; // Global ESP is off by default

        private void Awake()
        {
            // Initialize config first so all Menu/ESP classes can read it immediately
            config.Init(Config);

            // Add components
            menu = gameObject.AddComponent<Menu>();
            // ESP must exist before the reflection setup and the stage subscription below, since
            // both use it.
            esp = gameObject.AddComponent<ESP>();

            // Initialize reflection fields
            esp.getReflectionFields();

            // Subscribe to stage start
            Stage.onStageStartGlobal += OnStageStart;
        }

        private void Update()
        {
            // Toggle ESP using config keybind
            if (Input.GetKeyDown(config.ToggleEspKey.Value))
            {
                // The scan runs on every press before the flip, so switching on always starts from
                // fresh results; switching off pays for a scan too.
                esp.FindObjects();
                espEnabled = !espEnabled;
            }

            // Toggle Menu using config keybind
            if (Input.GetKeyDown(config.ToggleMenuKey.Value))
            {
                // Saving on both open and close keeps menu edits even if the game exits while the
                // menu is open.
                menu.showMenu = !menu.showMenu;
                // Save changes whenever menu is toggled
                config.configFile.Save();
            }
        }

        private void OnGUI()
        {
            menu.DrawMenu();

            if (espEnabled)
                esp.drawESP();
        }

        public void OnStageStart(Stage stage)
        {
            esp.Find();
        }

        private void OnDestroy()
        {
            // The event is static and keeps a reference to this plugin; removing the handler stops
            // OnStageStart running after destruction.
            Stage.onStageStartGlobal -= OnStageStart;
        }
    }
}
