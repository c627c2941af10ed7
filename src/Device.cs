using UnityEngine;

public static class Device
{
    /// <summary>
    /// Half the visible width of the UI in units of the camera's half height, that is the screen's
    /// aspect ratio.
    /// </summary>
    public static float UIRange
    {
        get { return (float)Screen.width / Screen.height; }
    }

    public static bool IsConnected()
    {
        return Connectivity.IsInternetConnected();
    }
}
