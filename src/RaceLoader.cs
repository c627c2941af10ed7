using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads the race scene for Race.current, at once or after a delay.
/// </summary>
public class RaceLoader : MonoBehaviour
{
    public const string SceneName = "Race";

    public static void LoadMap()
    {
        SceneManager.LoadScene(SceneName);
    }

    public static void LoadMap(float delaySeconds)
    {
        RaceLoader loader = CreationHelper.SpawnScriptInstance<RaceLoader>(PersistentAnchor.Get());
        loader.Invoke(loader.LoadAfterDelay, delaySeconds);
    }

    private void LoadAfterDelay()
    {
        Destroy(gameObject);
        LoadMap();
    }
}
