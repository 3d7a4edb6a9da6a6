// Game-host stand-in: plays the game's part for the BepInEx plugin. It loads the plugin on a game
// object (Awake), loads the example stages and raises their start, and runs one frame per typed line
// (Update, then OnGUI), printing what the IMGUI calls draw.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using RoR2;
using TALDEVAN;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GameHost
{
    public sealed class Host : IDisposable
    {
        public const string Help = "Type a key (F2 ESP, F3 menu), click N, slide N VALUE, type N TEXT, stage, quit; an empty line runs a frame.";
        private readonly TextWriter _out;
        private readonly List<string[]> _stages;
        private readonly GameObject _camera;
        private readonly GameObject _plugin;
        private readonly List<GameObject> _stageObjects = new List<GameObject>();
        private int _stage = -1;
        private int _frame;

        public Host(TextWriter output, string configPath = null)
        {
            _out = output;
            Imgui.Out = output;
            if (configPath != null)
                Paths.ConfigPath = configPath;
            _stages = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "stages.txt")).Split("\nstage ").Skip(1)
                .Select(s => s.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)).ToList();
            _camera = new GameObject("Main Camera");
            _camera.AddComponent<Camera>().transform.position = new Vector3(0, 2, 0);
            _plugin = new GameObject("BepInEx_Manager");
            _plugin.AddComponent<Main>();
            _out.WriteLine($"Plugin {Main.PluginName} {Main.PluginVersion} loaded; config {config.configFile.ConfigFilePath}");
            LoadNextStage();
        }

        /// <summary>Carries out one typed line and runs a frame; false on quit.</summary>
        public bool Run(string line)
        {
            var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            switch (words.FirstOrDefault()?.ToLowerInvariant())
            {
                case null:
                    break;
                case "quit":
                    return false;
                case "stage":
                    LoadNextStage();
                    break;
                case "click":
                    Imgui.Actions[int.Parse(words[1])] = null;
                    break;
                case "slide":
                case "type":
                    Imgui.Actions[int.Parse(words[1])] = words.Length > 2 ? words[2] : "";
                    break;
                default:
                    if (!Enum.TryParse(words[0], true, out KeyCode key))
                    {
                        _out.WriteLine(Help);
                        return true;
                    }
                    Input.Down.Add(key);
                    break;
            }
            _out.WriteLine($"--- frame {++_frame}");
            foreach (var obj in Object.FindObjectsOfType<GameObject>())
                obj.SendMessage("Update");
            // Each object gets OnGUI once a frame here, unlike Unity, which can call it several
            // times a frame, once for each GUI event such as layout, repaint and input.
            foreach (var obj in Object.FindObjectsOfType<GameObject>())
                obj.SendMessage("OnGUI");
            Input.Down.Clear();
            Imgui.EndFrame();
            return true;
        }

        private void LoadNextStage()
        {
            _stageObjects.ForEach(Object.Destroy);
            _stageObjects.Clear();
            var lines = _stages[++_stage % _stages.Count];
            _out.WriteLine($"Stage \"{lines[0]}\":");
            foreach (var line in lines.Skip(1))
            {
                var f = line.Split('|', StringSplitOptions.TrimEntries);
                var p = f[1].Split(' ').Select(s => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                var obj = new GameObject(f[0]);
                obj.transform.position = new Vector3(p[0], p[1], p[2]);
                var pickup = f.Length < 5 ? null : new PickupDef
                {
                    displayName = f[3],
                    isEquipment = f[4].EndsWith("Equipment"),
                    isLunar = f[4] == "LunarEquipment",
                    itemTier = Enum.TryParse(f[4], out ItemTier tier) ? tier : ItemTier.NoTier,
                };
                if (f[2] == "chest")
                    obj.AddComponent<ChestBehavior>().dropPickup = pickup;
                else if (f[2] == "shop")
                    obj.AddComponent<ShopTerminalBehavior>().pickup = pickup;
                else if (f[2] == "purchase")
                    obj.AddComponent<PurchaseInteraction>();
                _stageObjects.Add(obj);
                _out.WriteLine($"  {line}");
            }
            var stage = new GameObject("Stage");
            stage.AddComponent<Stage>();
            _stageObjects.Add(stage);
            stage.SendMessage("Start");
        }

        public void Dispose()
        {
            _stageObjects.ForEach(Object.Destroy);
            Object.Destroy(_plugin);
            Object.Destroy(_camera);
        }
    }

    public static class Program
    {
        public static void Main()
        {
            using var host = new Host(Console.Out);
            Console.WriteLine(Host.Help);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    if (!host.Run(line))
                        break;
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
                {
                    Console.WriteLine(Host.Help);
                }
            }
        }
    }
}
