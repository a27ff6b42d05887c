// Stand-in for UnityEngine.SceneManagement (Unity engine): the one scene; LoadScene reloads it at the end of the frame through the start's hook.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = PlayerLoopRunner.SceneName, buildIndex = 0 };
        public static void LoadScene(int sceneBuildIndex) => PlayerLoopRunner.sceneLoadRequested = true;
    }
}
