// Stand-in for UnityEngine.SceneManagement: scenes are the root scripts the host registered
// (Engine.RegisterScene); loading one destroys every object not kept with DontDestroyOnLoad.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name) { this.name = name; }

        public string name { get; }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        /// <summary>Raised when a scene's roots are created and awake, before their Start.</summary>
        public static event System.Action<Scene, LoadSceneMode> sceneLoaded;

        internal static void Loaded(string name) { sceneLoaded?.Invoke(new Scene(name), LoadSceneMode.Single); }
        internal static void ClearLoaded() { sceneLoaded = null; }

        /// <summary>Loads the scene at the start of the next frame.</summary>
        public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName, false); }

        /// <summary>Reaches progress 0.9 in the next frame and loads the scene in the frame after,
        /// once allowSceneActivation is true.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName) { return Engine.LoadScene(sceneName, true); }

        public static Scene GetActiveScene() { return Engine.ActiveScene(); }
    }
}
