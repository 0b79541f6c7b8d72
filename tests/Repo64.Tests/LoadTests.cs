/*
 * The plugin starts as BepInEx starts it, and its config file's rules.
 */
using System.IO;
using System.Linq;
using Alranix.REPO.Repo64;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace Repo64.Tests
{
    public class LoadTests
    {
        [Fact]
        public void LoadWritesConfigRegistersHubPatchesAndLogs()
        {
            // Without config lines Load deletes the file, so the plugin writes every setting with
            // its default.
            Host.Load();
            RunManager run = Host.StartRun();

            string config = File.ReadAllText(Host.ConfigFile);
            foreach (string entry in new[] { "DebugLogs = false", "ForceLevel = false", "HubTakeover = true", "VoteSeconds = 45", "MaxPaintings = 24", "MasterVolume = 0.85", "MusicVolume = 0.6" })
            {
                Assert.Contains(entry, config);
            }
            Assert.Contains("[Debug]", config);
            // Descriptions appear as lines starting with "## ", the way BepInEx writes a setting's
            // description.
            Assert.Contains("## Seconds the crew has to vote", config);
            Assert.Contains(run.levels, level => level.name == "Level - Alranix Hub World");
            // GetPatchInfo lists the Harmony IDs that patched a method, so this checks that the
            // plugin patched with its GUID.
            Assert.Contains(Repo64Plugin.PluginGuid, Harmony.GetPatchInfo(AccessTools.Method(typeof(RunManager), "SetRunLevel")).Owners);
            Assert.Contains(Repo64Plugin.PluginGuid, Harmony.GetPatchInfo(AccessTools.Method(typeof(LoadingUI), "PlayCrash")).Owners);
            // SingleOrDefault throws on a second runtime, so this passes only with exactly one.
            Assert.NotNull(Engine.Objects<Repo64Runtime>().SingleOrDefault());
            // Eight clips named from "Repo64" must exist and hold samples; empty clips do not
            // count.
            Assert.Equal(8, Engine.Objects<AudioClip>().Count(clip => clip.name.StartsWith("Repo64") && clip.samples > 0));
            Assert.Contains("Alranix REPO 64 v1.0.0 loaded. Level registered: Level - Alranix Hub World", Host.Output.ToString());
        }

        [Fact]
        public void ConfigValuesAreReadBackAndHeldToTheirRange()
        {
            // Out-of-range values are clamped: VoteSeconds 500 becomes 180 and MasterVolume -2
            // becomes 0. MaxPaintings 5 is in range and kept.
            Host.Load("[Debug]\nDebugLogs = true\n[Hub]\nVoteSeconds = 500\nMaxPaintings = 5\n[Audio]\nMasterVolume = -2\n");
            Host.StartRun().ChangeLevel(true, false, RunManager.ChangeLevelType.Normal);
            Host.Run(2f);

            Assert.Equal(180f, Repo64Plugin.Settings.VoteSeconds.Value);
            Assert.Equal(5, Repo64Plugin.Settings.MaxPaintings.Value);
            Assert.Equal(0f, Repo64Plugin.Settings.MasterVolume.Value);
            // The clamped value must also be written back to the config file.
            Assert.Contains("VoteSeconds = 180", File.ReadAllText(Host.ConfigFile));
            // Only three game levels exist, so three paintings are hung even though MaxPaintings
            // allows 5.
            Assert.Contains("Repo64 gallery hung 3 level painting(s).", Host.Output.ToString());
        }
    }
}
