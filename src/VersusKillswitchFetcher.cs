using GameServer;
using UnityEngine;

/// <summary>
/// Fetches the remote switch that turns the versus mode on or off. The last fetched value is kept
/// for the starts that cannot fetch it.
/// </summary>
public class VersusKillswitchFetcher : MonoBehaviour
{
    private const string TitleDataKey = "versus_enabled";
    private const string PrefsKey = "versus_killswitch";

    public bool versusEnabled;

    private bool downloading;
    private bool downloaded;

    public bool IsReady
    {
        get { return !downloading; }
    }

    public bool CanDownload()
    {
        return Connectivity.IsInternetConnected();
    }

    public void DownloadKillswitch()
    {
        downloading = true;
        GameServerClient.GetTitleData(TitleDataKey, (bool success, string value) =>
        {
            bool enabled;
            if (success && bool.TryParse(value, out enabled))
            {
                versusEnabled = enabled;
                downloaded = true;
                PlayerPrefs.SetInt(PrefsKey, enabled ? 1 : 0);
            }
            downloading = false;
        });
    }

    /// <summary>
    /// Without a value fetched this time, the last fetched one applies; never fetched, the mode
    /// stays off.
    /// </summary>
    public void UpdateValueIfNecessary()
    {
        if (!downloaded)
        {
            versusEnabled = PlayerPrefs.GetInt(PrefsKey, 0) == 1;
        }
    }
}
