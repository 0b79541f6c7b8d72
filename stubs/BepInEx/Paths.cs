// Stands in for BepInEx.Paths: the game folder and BepInEx's folders under it.
using System.IO;

namespace BepInEx
{
    public static class Paths
    {
        public static string GameRootPath { get; private set; } = Directory.GetCurrentDirectory();
        public static string BepInExRootPath => Path.Combine(GameRootPath, "BepInEx");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
        public static string PluginPath => Path.Combine(BepInExRootPath, "plugins");

        // Stand-in only: the host (the example) names the game folder before it loads plugins.
        public static void SetGameRoot(string dir)
        {
            GameRootPath = Path.GetFullPath(dir);
        }
    }
}
