/*
 * Holds one achievement's state, an id plus unlocked and reported flags. AppendTo writes it as
 * three dot-separated fields, and the string constructor reads that form back. Label and
 * description come from localization, with a fallback when no key exists. The first unlock reports
 * the id to game services.
 */
using System;
using System.Text;
using MIVEFEN.Localization;

[Serializable]
public class Achievement : IAppendable
{
    private const char SaveSeparator = '.';

    public string id;
    public bool unlocked;
    public bool reportedToServices;

    public Achievement()
    {
    }

    /// <summary>
    /// Expects the AppendTo form: the first part is the id, and a second or third part equal to "1"
    /// sets its flag. A null or empty string leaves every field at its default.
    /// </summary>
    public Achievement(string loadString)
    {
        if (string.IsNullOrEmpty(loadString))
        {
            return;
        }

        var splits = loadString.Split(SaveSeparator);

        id = splits[0];
        unlocked = splits[1] == "1";
        reportedToServices = splits[2] == "1";
    }

    public string Label =>
        LocalizationManager.Has("achiev_label_" + id) ? LocalizationManager.GetText("achiev_label_" + id) : "Achiev " + id;

    public string Description =>
        LocalizationManager.Has("achiev_desc_" + id) ? LocalizationManager.GetText("achiev_desc_" + id) : "Achiev " + id + " desc";

    public StringBuilder AppendTo(StringBuilder builder)
    {
        builder.Append(id).Append(SaveSeparator);
        builder.Append(unlocked.ToBitString()).Append(SaveSeparator);
        builder.Append(reportedToServices.ToBitString());
        return builder;
    }

    /// <summary>
    /// Returns true only for the call that flips the flag, so callers save only when something
    /// changed.
    /// </summary>
    public bool TryUnlocking()
    {
        if (unlocked)
        {
            return false;
        }

        Unlock();
        return true;
    }

    private void Unlock()
    {
        unlocked = true;

        TryReportToGameServices();
    }

    /// <summary>
    /// Maps the local id to the game-services id before reporting; reportedToServices is not
    /// changed here.
    /// </summary>
    public void TryReportToGameServices()
    {
        var googleId = GameServices.GetAchieveBundleId(id);
        GameServices.ReportAchiev(googleId);
    }
}
