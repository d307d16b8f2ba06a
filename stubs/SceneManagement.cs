// Stand-in for the Unity engine's scene loading. Scenes are built by code that the player registers in
// Engine.scenes; a change takes effect at the end of the frame.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string name) => Engine.nextscene = name;

        // progress rises over the frames and stops at 0.9 while allowSceneActivation is false.
        public static AsyncOperation LoadSceneAsync(string name) => Engine.loading = new AsyncOperation { scene = name };
    }
}
