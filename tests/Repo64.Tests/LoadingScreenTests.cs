/*
 * The hub's loading overlay, and the game's loading sounds kept silent while the hub owns the load.
 */
using Alranix.REPO.Repo64;
using UnityEngine;
using Xunit;

namespace Repo64.Tests
{
    public class LoadingScreenTests
    {
        [Fact]
        public void HubLoadShowsTheOverlayAndSilencesTheGamesSounds()
        {
            Host.Load();
            RunManager run = Host.StartRun();
            run.ChangeLevel(true, false, RunManager.ChangeLevelType.Normal);
            LoadingUI ui = LoadingUI.instance;
            // The level name switches to "Alranix Hub World" once the hub load has begun.
            Assert.True(Host.RunUntil(() => ui.levelNameText.text == "Alranix Hub World"));

            Transform overlay = GameObject.Find("Alranix Repo64 Loading").transform;
            // The overlay must sit before both of the game's texts in sibling order, since UI
            // draws earlier siblings underneath later ones.
            Assert.True(overlay.GetSiblingIndex() < ui.levelNumberText.transform.GetSiblingIndex());
            Assert.True(overlay.GetSiblingIndex() < ui.levelNameText.transform.GetSiblingIndex());
            Assert.Equal("HUB", ui.levelNumberText.text);
            // The game's second loading graphic is made clear and loses its sprite, so only the
            // overlay shows.
            Assert.Equal(Color.clear, ui.loadingGraphic02.color);
            Assert.Null(ui.loadingGraphic02.sprite);

            Assert.True(Host.RunUntil(() => LevelGenerator.Instance.Generated));
            Host.Run(0.5f);
            Assert.False(overlay.gameObject.activeSelf);
            // The game's loading sound must stay silent while the hub owns the load.
            Assert.DoesNotContain("[sound] loading screen", Host.Output.ToString());

            // With the hub as the current level, the next change is expected to bring the overlay
            // back.
            run.levelCurrent = LevelGenerator.Instance.Level;
            run.ChangeLevel(false, false, RunManager.ChangeLevelType.Normal);
            Assert.True(Host.RunUntil(() => overlay.gameObject.activeSelf));
            // With a game level current, the load is the game's: the overlay stays hidden, Manor
            // is named, and the game's crash sound plays.
            run.levelCurrent = run.levels[1];
            run.ChangeLevel(false, false, RunManager.ChangeLevelType.Normal);
            Assert.True(Host.RunUntil(() => ui.levelNameText.text == "Manor"));
            Assert.False(overlay.gameObject.activeSelf);
            Assert.True(Host.RunUntil(() => LevelGenerator.Instance.Generated));
            Host.Run(0.5f);
            Assert.Contains("[sound] loading screen crash", Host.Output.ToString());
        }
    }
}
