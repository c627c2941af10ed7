using GameServer;
using UnityEngine;

/// <summary>
/// Fetches the remote switch of the Christmas theme; it stays off when the switch cannot be read.
/// </summary>
public class XmasKillswitchFetcher : MonoBehaviour
{
    private const string TitleDataKey = "xmas_enabled";

    public bool xmasEnabled;

    private bool downloading;

    public bool IsReady
    {
        get { return !downloading; }
    }

    public void DownloadKillswitch()
    {
        downloading = true;
        GameServerClient.GetTitleData(TitleDataKey, (bool success, string value) =>
        {
            bool enabled;
            xmasEnabled = success && bool.TryParse(value, out enabled) && enabled;
            downloading = false;
        });
    }
}
