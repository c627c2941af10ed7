/*
 * Times one named section at a time on a shared Stopwatch; Start and Stop calls are compiled in
 * only when DEBUG_TIMES is defined.
 */
using System.Diagnostics;
using System.Collections.Generic;

public static class QuickStopwatch
{
	private static Stopwatch stopwatch = new Stopwatch();
    private static string name;
    
	private static Dictionary<string, Stopwatch> stopwatches;

	[Conditional("DEBUG_TIMES")]
	public static void Start(string watchName)
	{
        if (stopwatch.IsRunning)
        {
            stopwatch.Stop();
        }

        // Resetting means a new Start throws away whatever the previous section measured.
        stopwatch.Reset();
        name = watchName;

        stopwatch.Start();
	}

	[Conditional("DEBUG_TIMES")]
	public static void Stop()
	{
		stopwatch.Stop();
	}

	private static string GetTag()
	{
		return "[Stopwatch] ";
	}
}
