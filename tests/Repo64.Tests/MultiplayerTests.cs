/*
 * The crew kept in step through a Photon room. This process is one member; the test writes the
 * other member's lines into the shared room file, as another running example would.
 */
using System;
using System.IO;
using System.Linq;
using Alranix.REPO.Repo64;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Repo64.Tests
{
    public class MultiplayerTests
    {
        private readonly string _room = Path.Combine(Path.GetTempPath(), "repo64-room-" + Guid.NewGuid().ToString("N") + ".txt");

        [Fact]
        public void AClientsVoteIsCountedByTheMasterWithItsOwn()
        {
            RunManager run = JoinAndVote(1);

            Peer("event\t2\tOthers\t180\ta3\ti0\ti1\ti2");
            Host.StandBefore(1);

            string room = File.ReadAllText(_room);
            Assert.Contains("event\t1\tOthers\t181\ta3\ti0\ti2\ti0", room);
            Assert.Contains("event\t1\tOthers\t182\ta1\ti1", room);
            Assert.Equal("VOTES: 2", Host.VoteLabel(1));
            Assert.True(Host.RunUntil(() => run.levelCurrent == run.levels[1], 5f));
        }

        [Fact]
        public void TheMastersTallyAndPickReachTheClient()
        {
            RunManager run = JoinAndVote(2);
            Assert.Contains("event\t2\tOthers\t183\ta1\ti0", File.ReadAllText(_room));

            Host.StandBefore(2);
            Assert.Contains("event\t2\tOthers\t180\ta3\ti0\ti2\ti2", File.ReadAllText(_room));
            Peer("event\t1\tOthers\t181\ta3\ti0\ti0\ti2");
            Peer("event\t1\tOthers\t182\ta1\ti2");

            Assert.Equal("VOTES: 2", Host.VoteLabel(2));
            Assert.Contains("[big message] THE CREW CHOSE: MUSEUM", Host.Output.ToString());
        }

        [Fact]
        public void DispatchIgnoresOtherCodesPayloadsAndEventsBeforeTheRuntime()
        {
            JoinAndVote(1);
            Console.SetError(Host.Output);

            Peer("event\t2\tOthers\t99\ta3\ti0\ti1\ti2");
            Peer("event\t2\tOthers\t180\ti1");
            Assert.Equal("", Host.VoteLabel(1));
            Peer("event\t2\tOthers\t180\ta3\ti0\ti1\ti2");
            Assert.Equal("VOTES: 1", Host.VoteLabel(1));

            UnityEngine.Object.Destroy(Repo64Runtime.Instance.gameObject);
            Host.Run(0.1f);
            Peer("event\t2\tOthers\t180\ta3\ti0\ti2\ti3");
            Assert.DoesNotContain("Exception", Host.Output.ToString());

            PhotonNetwork.LeaveRoom();
            int lines = File.ReadAllLines(_room).Length;
            Repo64Plugin.RaiseToOthers(180, new object[] { 0, 1, 1 });
            Assert.Equal(lines, File.ReadAllLines(_room).Length);
        }

        /// <summary>
        /// Joins the room as the given actor of two, readies the other member and runs until the
        /// vote starts.
        /// </summary>
        private RunManager JoinAndVote(int actor)
        {
            Host.Load();
            PhotonNetwork.JoinRoom(_room, actor, 2);
            RunManager run = Host.StartRun();
            run.ChangeLevel(true, false, RunManager.ChangeLevelType.Normal);
            int other = 3 - actor;
            int scene = SceneManager.GetActiveScene().handle;
            Peer($"rpc\t{other}\tAllBuffered\t1\t{scene}\tPlayerReady\ta0");
            if (actor == 2)
            {
                Assert.True(Host.RunUntil(() => LevelGenerator.Instance.Level != null));
                Peer($"rpc\t1\tAllBuffered\t1\t{scene}\tGenerateDone\ta0");
            }
            Assert.True(Host.RunUntil(() => Host.Output.ToString().Contains("[big message] THE GALLERY OF REPO 64")));
            return run;
        }

        /// <summary>
        /// The other member writes a line to the room; this member reads it on its next frames.
        /// </summary>
        private void Peer(string line)
        {
            File.AppendAllText(_room, line + "\n");
            Host.Run(0.1f);
        }
    }
}
