/*
 * The vote and its rules, and MasterVolume: standing in front of a painting votes, the master picks
 * the level and the game loads it.
 */
using System.Linq;
using Alranix.REPO.Repo64;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace Repo64.Tests
{
    public class VoteTests
    {
        [Fact]
        public void StandingBeforeAPaintingVotesAndTheGameLoadsThePick()
        {
            RunManager run = Host.StartVote();
            Level manor = run.levels[1];

            Host.StandBefore(1);

            // One stand counts as exactly one vote for painting 1, which is the Manor level taken
            // above.
            Assert.Equal("VOTES: 1", Host.VoteLabel(1));
            // Both timers must be positive, so the camera is held in place and the player's input
            // is frozen while the pick is announced.
            Assert.True(CameraPosition.instance.OverridePositionTimer > 0f && PlayerController.instance.InputDisableTimer > 0f);
            string output = Host.Output.ToString();
            Assert.Contains("[sound] Repo64Whoosh", output);
            Assert.Contains("[sound] Repo64Fanfare", output);
            Assert.Contains("[big message] THE CREW CHOSE: MANOR", output);
            // After three seconds the hub is still loaded; only after half a second more does the
            // chosen level replace it.
            Host.Run(3f);
            Assert.True(Repo64Plugin.IsHubLevel(run.levelCurrent));
            Host.Run(0.5f);
            Assert.Same(manor, run.levelCurrent);
            Assert.Contains("[game] loading level Level - Manor", Host.Output.ToString());
        }

        [Fact]
        public void ATieIsPickedAmongTheTied()
        {
            // Config text in section and key form sets a ten-second vote window.
            Host.StartVote("[Hub]\nVoteSeconds = 10\n");
            AddPlayers(2);
            Host.StandBefore(0);
            // Together with the host's vote on painting 0, this received vote leaves paintings 0
            // and 2 tied, as the assertion below expects.
            Repo64Runtime.Instance.ReceiveVote(new object[] { 0, 2, 2 });

            // PickWinner is called through reflection thirty times, so both tied indices should
            // show up and no other index should.
            int[] picks = Enumerable.Range(0, 30).Select(_ => Traverse.Create(Repo64Runtime.Instance).Method("PickWinner").GetValue<int>()).ToArray();
            Assert.Equal(new[] { 0, 2 }, picks.Distinct().OrderBy(i => i));
        }

        [Fact]
        public void NoVotesStillPickALevelWhenTheTimeIsUp()
        {
            RunManager run = Host.StartVote("[Hub]\nVoteSeconds = 10\n");
            Level hub = run.levelCurrent;

            Assert.True(Host.RunUntil(() => run.levelCurrent != hub, 15f));
            // With no votes cast, the level picked when the timer runs out must still be one of
            // the first three.
            Assert.Contains(run.levelCurrent, run.levels.Take(3));
            Assert.Contains("THE CREW CHOSE", Host.Output.ToString());
        }

        [Fact]
        public void ASecondVoteAddsNoCountAndTheTimerResolves()
        {
            Host.StartVote("[Hub]\nVoteSeconds = 10\n");
            AddPlayers(1);
            Host.StandBefore(2);
            Host.Run(2f);
            Host.StandBefore(0);
            Host.Run(4f);

            // Moving to painting 0 leaves the first vote on 2 as it is and adds nothing to 0.
            Assert.Equal("VOTES: 1", Host.VoteLabel(2));
            Assert.Equal("", Host.VoteLabel(0));
            Assert.DoesNotContain("THE CREW CHOSE", Host.Output.ToString());
            // Museum, at index 2, wins once the ten-second window ends.
            Assert.True(Host.RunUntil(() => Host.Output.ToString().Contains("THE CREW CHOSE: MUSEUM"), 6f));
        }

        [Fact]
        public void MasterVolumeZeroSilencesTheEffects()
        {
            Host.StartVote("[Audio]\nMasterVolume = 0\n");
            Host.StandBefore(1);

            Assert.Equal("VOTES: 1", Host.VoteLabel(1));
            // A volume of zero mutes every Repo64 sound, but the vote is still counted.
            Assert.DoesNotContain("[sound] Repo64", Host.Output.ToString());
        }

        private static void AddPlayers(int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Each added PlayerAvatar counts as one more player, and the names go on from
                // "Player 2".
                new GameObject("Player " + (i + 2)).AddComponent<PlayerAvatar>();
            }
        }
    }
}
