// Stand-in for Unity's UnityEngine.SceneManagement: loads the scenes that the player registered.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return EngineRuntime.LoadSceneAsync(sceneBuildIndex); }
        public static void LoadScene(int sceneBuildIndex) { EngineRuntime.LoadScene(sceneBuildIndex); }
    }
}
