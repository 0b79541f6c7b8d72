/*
 * Painting images and music files beside the dll.
 */
using System.IO;
using Alranix.REPO.Repo64;
using UnityEngine;
using Xunit;

namespace Repo64.Tests
{
    public class ArtAndMusicTests
    {
        [Fact]
        public void ImagesAndMusicBesideTheDllAreUsed()
        {
            // The files go into the directory of the plugin's dll, which all tests share. Host
            // turns off test parallelization, so no other test runs while they exist, and the
            // finally block removes them.
            string image = Path.Combine(Host.PluginDir, "repo64_painting_2.png");
            // The jpg and the cutscene ogg hold plain text, so each is a file that exists but
            // cannot be decoded.
            string unreadable = Path.Combine(Host.PluginDir, "repo64_painting_1.jpg");
            string music = Path.Combine(Host.PluginDir, "repo64_hub.ogg");
            string broken = Path.Combine(Host.PluginDir, "repo64_cutscene.ogg");
            // For the size checks below to hold, the bundled Data/painting.png has to be 6 by 4
            // pixels.
            File.Copy(Path.Combine(Host.PluginDir, "Data", "painting.png"), image, true);
            File.WriteAllText(unreadable, "not an image");
            File.WriteAllText(broken, "not a song");
            File.Copy(Path.Combine(Host.PluginDir, "Data", "hub.ogg"), music, true);
            try
            {
                // MusicVolume 0.3 comes back in the printed sound line as "volume 0.30".
                RunManager run = Host.StartVote("[Debug]\nDebugLogs = true\n[Audio]\nMusicVolume = 0.3\n");

                // Index 1 is expected to show the copied repo64_painting_2.png. Index 0, whose jpg
                // cannot be read, is expected to keep a 128-wide texture.
                Assert.Equal(6, Canvas(1).width);
                Assert.Equal(4, Canvas(1).height);
                Assert.Equal(128, Canvas(0).width);
                string output = Host.Output.ToString();
                Assert.Contains("Repo64 loaded music: repo64_hub.ogg", output);
                // repo64_course.ogg is never written, so it is reported as missing optional music,
                // not logged as a warning.
                Assert.Contains("Repo64 optional music not found: repo64_course.ogg", output);
                Assert.Contains("[Warning:Alranix REPO 64] Repo64 failed to load music repo64_cutscene.ogg", output);
                Assert.Contains("[sound] repo64_hub (volume 0.30, pitch 1.00, looped)", output);

                // Standing before the first painting must move the run to levels[0] within 5
                // simulated seconds. The extra half second gives the hub music time to print its
                // stop.
                Host.StandBefore(0);
                Assert.True(Host.RunUntil(() => run.levelCurrent == run.levels[0], 5f));
                Host.Run(0.5f);
                Assert.Contains("[sound] repo64_hub stops", Host.Output.ToString());
            }
            finally
            {
                File.Delete(image);
                File.Delete(unreadable);
                File.Delete(music);
                File.Delete(broken);
            }
        }

        /// <summary>
        /// Takes the texture from the painting's child named "Canvas". With no such child this
        /// returns null, and the width checks then throw.
        /// </summary>
        private static Texture Canvas(int painting)
        {
            Transform frame = Host.Painting(painting).transform;
            for (int i = 0; i < frame.childCount; i++)
            {
                if (frame.GetChild(i).name == "Canvas")
                {
                    return frame.GetChild(i).GetComponent<Renderer>().sharedMaterial.mainTexture;
                }
            }
            return null;
        }
    }
}
