/*
 * Survives scene loads and adds up elapsed time and frame count every frame until Kill destroys
 * its GameObject.
 */
using UnityEngine;
using System.Runtime.CompilerServices;

public class DebugLoaderWatchdog : MonoBehaviour {

    int frameCount;
    float time;

    void Awake () {
        DontDestroyOnLoad (gameObject);
    }

    void Update () {
        time += Time.deltaTime;
        frameCount++;
        if (frameCount % 10 == 0)
        {
        }
    }

    public void Kill () {
        Destroy(gameObject);
    }

    void OnDestroy () {
    }

    private string GetTag()
    {
        return "[LoaderWatchdog] ";
    }
}
