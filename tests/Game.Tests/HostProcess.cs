using System;
using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>
/// Runs the start (host/) as a player does: commands on standard input, one a line; what it prints
/// comes back, with its log. Each game keeps its saves in its own PlayerPrefs file.
/// </summary>
sealed class HostProcess
{
    public readonly string prefsPath = Path.Combine(Path.GetTempPath(), "host-" + Guid.NewGuid().ToString("N") + ".json");

    public string Run(params string[] commands)
    {
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false
        };
        start.Environment["PLAYERPREFS_PATH"] = prefsPath;
        using (Process host = Process.Start(start))
        {
            var log = host.StandardError.ReadToEndAsync();
            foreach (string command in commands)
            {
                host.StandardInput.WriteLine(command);
            }
            host.StandardInput.Close();
            string output = host.StandardOutput.ReadToEnd();
            Assert.True(host.WaitForExit(120000));
            Assert.True(host.ExitCode == 0, output + log.Result);
            return output + log.Result;
        }
    }

    /// <summary>Starts from a save of a player who has finished the tutorial and nothing more.</summary>
    public HostProcess TutorialDone()
    {
        File.WriteAllText(prefsPath, "{\"strings\":{\"Main\":\"{\\\"Tut\\\":\\\"27.6.4.4.4\\\",\\\"version\\\":\\\"1\\\"}\"}}");
        return this;
    }

    public string Prefs()
    {
        return File.ReadAllText(prefsPath);
    }
}
