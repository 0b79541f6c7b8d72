/*
 * Stand-in for Unity's SceneManager: one active scene at a time. Loading a scene gives it a new
 * handle and destroys every root object that was not marked DontDestroyOnLoad; the caller then
 * makes the new scene's objects.
 */
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int handle;
        public string name;
    }

    public static class SceneManager
    {
        private static Scene _active = new Scene { handle = 1, name = "Main" };

        public static Scene GetActiveScene()
        {
            return _active;
        }

        public static void LoadScene(string sceneName)
        {
            Engine.DestroySceneObjects();
            _active = new Scene { handle = _active.handle + 1, name = sceneName };
            System.Console.WriteLine("[scene] loaded " + sceneName);
        }
    }
}
