/*
 * The hub's gallery is generated in place of the game's level, and its environment set up in place
 * of the game's; any other level goes the game's way.
 */
using System.Collections.Generic;
using System.Linq;
using Alranix.REPO.Repo64;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace Repo64.Tests
{
    public class GenerationTests
    {
        /// <summary>
        /// Needs Host.Load to register the hub level; StartRun then adds the three game levels
        /// Arctic, Manor and Museum.
        /// </summary>
        [Fact]
        public void HubGeneratesTheGalleryWithAPaintingPerLevel()
        {
            Host.Load();
            Host.StartRun().ChangeLevel(true, false, RunManager.ChangeLevelType.Normal);
            Assert.True(Host.RunUntil(() => LevelGenerator.Instance.Generated));
            // The extra second of frames lets work that follows generation, such as the player
            // spawn checked below, finish.
            Host.Run(1f);

            Transform gallery = GameObject.Find("Repo64 Gallery").transform;
            List<string> parts = Enumerable.Range(0, gallery.childCount).Select(i => gallery.GetChild(i).name).ToList();
            // Each name only has to appear once among the gallery's direct children; the pillars
            // are counted exactly.
            foreach (string part in new[] { "Floor", "Ceiling", "Wall South", "Wall North", "Wall West", "Wall East", "Rug", "Chandelier Ring", "Chandelier Light", "Floor Light" })
            {
                Assert.Contains(part, parts);
            }
            Assert.Equal(4, parts.Count(p => p == "Pillar"));
            // Host.Painting uses Single, so each index must have exactly one painting. The titles
            // follow the levels' narrative names in list order, and the hub itself gets no
            // painting.
            Assert.Equal(new[] { "Arctic", "Manor", "Museum" }, Enumerable.Range(0, 3).Select(i => Host.Painting(i).Title));
            // The forward vectors are compared through ToString, so three distinct strings mean
            // each painting faces a different way at printed precision.
            Assert.Equal(3, Enumerable.Range(0, 3).Select(i => Host.Painting(i).transform.forward.ToString()).Distinct().Count());
            Assert.Equal(6, Engine.Objects<SpawnPoint>().Count());
            Assert.Equal(2, LevelGenerator.Instance.LevelPathPoints.Count);
            // playerSpawned is a private field, so it is read through Harmony's Traverse.
            Assert.Equal(1, Traverse.Create(LevelGenerator.Instance).Field<int>("playerSpawned").Value);
            Assert.Equal(GameDirector.gameState.Main, GameDirector.instance.currentState);
            // The nav mesh line is printed on the game's way of generating, as the second test
            // shows, so it must not appear for the hub.
            Assert.DoesNotContain("checked against the nav mesh", Host.Output.ToString());
        }

        [Fact]
        public void HubSetsItsEnvironmentAndOtherLevelsKeepTheGames()
        {
            Host.Load();
            Host.StartRun().ChangeLevel(true, false, RunManager.ChangeLevelType.Normal);
            Assert.True(Host.RunUntil(() => LevelGenerator.Instance.Generated));

            Assert.Equal(105f, Camera.main.farClipPlane);
            Assert.Equal(12f, RenderSettings.fogStartDistance);
            Assert.Equal(95f, RenderSettings.fogEndDistance);
            Assert.Equal(Repo64Runtime.Instance.CurrentFogColor, RenderSettings.fogColor);
            // The camera's background has to match the fog colour, so distant space blends into
            // the fog.
            Assert.Equal(RenderSettings.fogColor, Camera.main.backgroundColor);
            Assert.Equal(0.5f, Traverse.Create(EnvironmentDirector.Instance).Field<float>("DarkAdaptationLerp").Value);
            Assert.True(Traverse.Create(EnvironmentDirector.Instance).Field<bool>("SetupDone").Value);

            // Load resets the engine. With the takeover off and the hub level removed from the
            // list, this load runs the game's own generation.
            Host.Load("[Hub]\nHubTakeover = false\n");
            RunManager run = Host.StartRun();
            run.levels.RemoveAll(Repo64Plugin.IsHubLevel);
            run.ChangeLevel(true, false, RunManager.ChangeLevelType.Normal);
            Assert.True(Host.RunUntil(() => LevelGenerator.Instance.Generated));
            Host.Run(1f);

            // 40 is the game's far clip plane, not the hub's 105.
            Assert.Equal(40f, Camera.main.farClipPlane);
            Assert.Contains("the game's way", Host.Output.ToString());
            Assert.Contains("checked against the nav mesh", Host.Output.ToString());
        }
    }
}
