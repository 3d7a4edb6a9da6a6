/*
 * Runs the overlay plugin inside a scripted game host that writes each frame's draw calls as text
 * into a StringWriter, keeping its files in a fresh temporary folder. Frame clears that writer,
 * runs one host command, and returns only that frame's text; the command is a key name, click,
 * slide, stage, or an empty string for a plain frame. Tests change the static config entries
 * directly or through the menu and match label lines in the returned text. xUnit builds a new
 * instance for each test, so each test gets its own host and folder.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using GameHost;
using UnityEngine;
using Xunit;

namespace TALDEVAN.Tests.Mod
{
    /// <summary>The plugin on the game host, with the host's first example stage loaded.</summary>
    public class ModTests : IDisposable
    {
        /// <summary>
        /// The folder holds the host's files, including the config file, and Dispose deletes it.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
        private readonly StringWriter _out = new StringWriter();
        /// <summary>
        /// Not readonly: the restart test replaces the host with a fresh one on the same folder.
        /// </summary>
        private Host _host;

        public ModTests()
        {
            _host = new Host(_out, _dir);
        }

        public void Dispose()
        {
            _host.Dispose();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Reads the config file the plugin bound, so tests can check what was saved to disk.
        /// </summary>
        private static string ConfigText => File.ReadAllText(config.configFile.ConfigFilePath);

        private string Frame(string command)
        {
            // Clearing first keeps text from earlier frames out of the returned frame.
            _out.GetStringBuilder().Clear();
            _host.Run(command);
            return _out.ToString();
        }

        /// <summary>
        /// Returns the first capture group of the match, or an empty string when nothing matches.
        /// </summary>
        private static string Control(string frame, string pattern) => Regex.Match(frame, pattern).Groups[1].Value;

        [Fact]
        public void PluginBindsItsConfigAndReadsItBackOnTheNextStart()
        {
            File.WriteAllText(config.configFile.ConfigFilePath, ConfigText.Replace("Toggle ESP = F2", "Toggle ESP = F5")
                .Replace("Label Size = 12", "Label Size = 20").Replace("Shop = 0, 0.5, 1, 1", "Shop = 1, 0, 0, 1"));
            // Disposing and rebuilding the host makes the plugin load the edited file again on the
            // same folder.
            _host.Dispose();
            _host = new Host(_out, _dir);

            Assert.Equal(KeyCode.F5, config.ToggleEspKey.Value);
            Assert.Equal(new Color(0.988f, 0.725f, 0.925f), config.ColorTier_VoidCommon.Value);
            // F5 now toggles the overlay, and the Shop label uses the colour and size written to
            // the file.
            Assert.Contains("label \"Shop\" rgb(1.00,0.00,0.00) size 20", Frame("F5"));
        }

        [Fact]
        public void F2ScansAndTogglesTheOverlay()
        {
            var frame = Frame("F2");
            Assert.Contains("label \"Chest\" rgb(1.00,1.00,1.00)", frame);
            Assert.Contains("label \"Shop\" rgb(0.00,0.50,1.00)", frame);
            Assert.Contains("label \"Ancient Crown\" rgb(1.00,0.00,0.00)", frame);
            // These objects are present but must not get labels on the first toggle.
            Assert.DoesNotContain("Drone", frame);
            Assert.DoesNotContain("Barrel", frame);

            config.ShowShopItemNames.Value = false;
            frame = Frame("");
            Assert.DoesNotContain("Fuel Cell", frame);
            Assert.Contains("Ancient Crown", frame);
            // A second F2 turns the overlay off, so the frame draws no labels.
            Assert.DoesNotContain("label", Frame("F2"));
        }

        [Fact]
        public void F3OpensTheMenuAndItsChangesAreSaved()
        {
            // F3 opens the menu; the regex takes the bracketed number of the Chests checkbox so it
            // can be clicked off.
            var frame = Frame("click " + Control(Frame("F3"), @"\[(\d+)\] \[x\] Chests"));
            frame = Frame("click " + Control(frame, @"Shops \[(\d+)\] button"));
            Assert.Contains("window 1 \"Shops Color\"", frame);
            // Slides the colour window's G slider to 0.25, turning Shop from 0, 0.5, 1, 1 into 0,
            // 0.25, 1, 1.
            Frame("slide " + Control(frame, @"G: .*\n\s*\[(\d+)\] slider") + " 0.25");
            // Pressing F3 again closes the menu, and the file checks below show the changes were
            // saved by then.
            Frame("F3");

            Assert.Contains("Chests = False", ConfigText);
            Assert.Contains("Shop = 0, 0.25, 1, 1", ConfigText);
        }

        [Fact]
        public void ANewStageStartFindsItsObjects()
        {
            Frame("F2");
            // The stage command starts a new stage, and labels must come from that stage's
            // objects.
            var frame = Frame("stage");
            Assert.Contains("label \"Shrine of Combat\"", frame);
            Assert.Contains("label \"Void Shard\" rgb(0.99,0.73,0.93)", frame);
            Assert.DoesNotContain("label \"Scrapper\"", frame);
        }

        [Fact]
        public void AltLookDrawsOnlyTheCharacterAndTheShadowSurroundsIt()
        {
            config.AltTextToggle.Value = true;
            config.AltText.Value = "#";
            config.TextShadowSize.Value = 2;
            var frame = Frame("F2");
            Assert.DoesNotContain("label \"Chest\"", frame);
            Assert.DoesNotContain("Swift Boots", frame);
            Assert.Contains("label \"#\" rgb(0.00,0.50,1.00) size 12 at (696.7,416.7)", frame);
            // With a shadow size of 2, the black copy is drawn 2 units up and left of the label:
            // 696.7 minus 2 gives 694.7, and 416.7 minus 2 gives 414.7.
            Assert.Contains("label \"#\" rgb(0.00,0.00,0.00) size 12 at (694.7,414.7)", frame);

            config.DrawTextShadow.Value = false;
            Assert.DoesNotContain("rgb(0.00,0.00,0.00)", Frame(""));
        }

        [Fact]
        public void ShrineKindsAndTheCatchAllFollowTheirToggles()
        {
            config.DrawShrine_Blood.Value = false;
            // The catch-all adds other purchasable objects, such as LockedDoor in grey, but still
            // leaves out Rock and Drone.
            config.DrawAllPurchaseInteractionsToggle.Value = true;
            var frame = Frame("F2");
            Assert.DoesNotContain("Shrine of Blood", frame);
            Assert.Contains("label \"Shrine of Chance\"", frame);
            Assert.Contains("label \"LockedDoor\" rgb(0.50,0.50,0.50)", frame);
            Assert.DoesNotContain("Rock", frame);
            Assert.DoesNotContain("Drone", frame);

            config.DrawShrinesToggle.Value = false;
            // Turning off the shrine toggle hides every shrine kind, even those whose own toggle
            // is still on.
            Assert.DoesNotContain("Shrine of", Frame(""));
        }
    }
}
