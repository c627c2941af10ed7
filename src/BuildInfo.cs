/*
 * Fills version and textureCompression once, from the Resources text asset "Build/build_info",
 * when BuildInfo is first used.
 */
using UnityEngine;
using System;

public static class BuildInfo {

    public const int VersionCode = 1;

    public static BuildVersion version;

    public static string textureCompression;

    static BuildInfo () {
        // Default that stays in place if the file can't be read.
        textureCompression = "N";
        LoadFromFile();
    }

    private static void LoadFromFile ()
    {
        TextAsset asset = null;
        try
        {
            asset = Resources.Load("Build/build_info") as TextAsset;
            // Splits on spaces and newlines; token 1 is the version and token 5 the texture
            // compression. A missing asset, too few tokens or a bad version is swallowed, and the
            // defaults remain.
            string[] split = asset.text.Split(new char[]{' ', '\n'});
            version = new BuildVersion(split[1]);
            textureCompression = split[5];
        }
        catch (Exception)
        {
        }
        finally
        {
            if (asset != null)
            {
                Resources.UnloadAsset(asset);
            }
        }
    }
}
