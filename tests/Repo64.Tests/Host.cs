/*
 * Test helper: starts the plugin the way the example does (BepInEx's part, then the game's run) on
 * a fresh engine, captures what the run prints, and drives frames.
 */
using System;
using System.IO;
using System.Linq;
using Alranix.REPO.Repo64;
using BepInEx;
using HarmonyLib;
using Photon.Pun;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Repo64.Tests
{
    internal static class Host
    {
        public const float Frame = 1f / 30f;
        public static readonly string GameDir = Path.Combine(Path.GetTempPath(), "repo64-tests");
        public static readonly string PluginDir = Path.GetDirectoryName(typeof(Repo64Plugin).Assembly.Location);
        public static StringWriter Output = new StringWriter();

        public static string ConfigFile => Path.Combine(Paths.ConfigPath, Repo64Plugin.PluginGuid + ".cfg");

        /// <summary>
        /// A fresh engine and config file (holding the given lines, if any), then the plugin on a
        /// new GameObject, as the chainloader starts it.
        /// </summary>
        public static void Load(string config = null)
        {
            Engine.Reset();
            PhotonNetwork.LeaveRoom();
            new Harmony("tests").UnpatchAll(Repo64Plugin.PluginGuid);
            Paths.SetGameRoot(GameDir);
            Directory.CreateDirectory(Paths.ConfigPath);
            File.Delete(ConfigFile);
            if (config != null)
            {
                File.WriteAllText(ConfigFile, config);
            }
            Output = new StringWriter();
            Console.SetOut(Output);
            new GameObject(typeof(Repo64Plugin).FullName).AddComponent(typeof(Repo64Plugin));
        }

        public static RunManager StartRun()
        {
            RunManager run = new GameObject("Run Manager").AddComponent<RunManager>();
            run.levels.InsertRange(0, new[] { MakeLevel("Arctic"), MakeLevel("Manor"), MakeLevel("Museum") });
            run.levelCurrent = run.levels[0];
            return run;
        }

        public static Level MakeLevel(string narrativeName)
        {
            Level level = ScriptableObject.CreateInstance<Level>();
            level.name = "Level - " + narrativeName;
            level.NarrativeName = narrativeName;
            return level;
        }

        /// <summary>
        /// Loads the plugin and the hub, and runs until the crew is asked to vote.
        /// </summary>
        public static RunManager StartVote(string config = null)
        {
            Load(config);
            RunManager run = StartRun();
            run.ChangeLevel(true, false, RunManager.ChangeLevelType.Normal);
            Assert.True(RunUntil(() => Output.ToString().Contains("[big message] THE GALLERY OF REPO 64")));
            return run;
        }

        public static bool RunUntil(Func<bool> condition, float seconds = 60f)
        {
            for (float t = 0f; t < seconds; t += Frame)
            {
                Engine.Frame(Frame);
                if (condition())
                {
                    return true;
                }
            }
            return false;
        }

        public static void Run(float seconds)
        {
            RunUntil(() => false, seconds);
        }

        public static Repo64Painting Painting(int index)
        {
            return Engine.Objects<Repo64Painting>().Single(p => p.LevelIndex == index);
        }

        public static string VoteLabel(int index)
        {
            Transform painting = Painting(index).transform;
            return painting.GetChild(painting.childCount - 1).GetComponent<TMP_Text>().text;
        }

        /// <summary>
        /// The local player stands on the spot in front of the painting.
        /// </summary>
        public static void StandBefore(int index)
        {
            Transform painting = Painting(index).transform;
            PlayerController.instance.playerAvatarScript.transform.position = painting.position + painting.forward;
            Run(0.2f);
        }
    }
}
