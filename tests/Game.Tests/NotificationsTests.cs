/*
 * Checks that going to the background schedules a reminder and that coming back cancels it, unless
 * notifications are off in the options. PauseAndResume redirects standard error around one pause
 * and resume, restores the old writer even if the engine throws, and returns what was written.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class NotificationsTests
{
	/// <summary>
	/// What the notifications service logged while the game went to the background and came back.
	/// </summary>
	private static string PauseAndResume()
	{
		var log = new StringWriter();
		TextWriter error = Console.Error;
		Console.SetError(log);
		try
		{
			Engine.Pause(true);
			Engine.Pause(false);
		}
		finally
		{
			Console.SetError(error);
		}
		return log.ToString();
	}

	[Fact]
	public void AReminderIsScheduledOnPauseForFivePmAWeekLaterUnlessTurnedOffInTheOptions()
	{
		if (IsolatedGame.Run(AReminderIsScheduledOnPauseForFivePmAWeekLaterUnlessTurnedOffInTheOptions))
		{
			return;
		}
		ServicesTestGame.Start();
		Notifications.Create();
		// Seven days from today at 17:00 local time; for example, a pause on a Monday expects the
		// next Monday at 17:00.
		DateTime due = DateTime.Now.AddDays(7).Date.AddHours(17);

		string log = PauseAndResume();
		Assert.Contains("scheduled #7 at " + due + ":", log);
		// The cancel from the resume must be the last line logged.
		Assert.EndsWith("all cancelled" + Environment.NewLine, log);

		Options.NotificationsEnabled = false;
		Assert.DoesNotContain("scheduled", PauseAndResume());
	}
}
