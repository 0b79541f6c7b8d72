/*
 * The hub replaces the game's pick of the next run level, and the cases where the pick stands.
 */
using Alranix.REPO.Repo64;
using HarmonyLib;
using Xunit;

namespace Repo64.Tests
{
    public class TakeoverTests
    {
        [Theory]
        [InlineData(true, false, false, false, true)]
        [InlineData(false, true, false, false, true)]
        [InlineData(false, false, false, false, false)]
        [InlineData(true, false, true, false, false)]
        [InlineData(true, false, false, true, false)]
        public void HubReplacesThePickUnlessTurnedOffOverOrOutsideTheList(bool hubTakeover, bool forceLevel, bool gameOver, bool outsideList, bool hub)
        {
            Host.Load($"[Debug]\nForceLevel = {forceLevel}\n[Hub]\nHubTakeover = {hubTakeover}\n");
            RunManager run = Host.StartRun();
            // The hub is a run level too; left out here, so the game's own pick is never the hub.
            run.levels.RemoveAll(Repo64Plugin.IsHubLevel);
            Traverse.Create(run).Field("gameOver").SetValue(gameOver);
            if (outsideList)
            {
                run.levels.Clear();
                run.levelCurrent = Host.MakeLevel("Shop");
            }

            run.SetRunLevel();

            Assert.Equal(hub, Repo64Plugin.IsHubLevel(run.levelCurrent));
        }
    }
}
