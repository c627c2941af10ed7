/*
 * Covers the options screen, session analytics, the language switch, the main pane's button bar,
 * and the rater and agent windows. Two tests run the game through HostProcess with a script of
 * press, screen and back commands, then read its output and saved prefs. A second Run on the same
 * HostProcess starts the game again over the prefs the first run left. The other tests run
 * in-process, and Back sends the escape key and then one frame.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class OptionsTests
{
    [Fact]
    public void TheOptionsSwitchAndShowTheCreditsBackGoesBackAndTheChoicesSurviveAQuit()
    {
        var game = new HostProcess().TutorialDone();

        // Music and notifications are each pressed once, turning both off. The three screens show
        // credits over options, then options, then the main pane.
        string first = game.Run("press MainPane OptionsAction", "press OptionsPane MusicAction", "press OptionsPane NotificationAction",
            "press OptionsPane CreditsAction", "screen", "back", "screen", "back", "screen", "back", "press MenuControl QuitConfirmedAction");
        Assert.Contains("musicLabel/textMesh: Music: Off", first);
        Assert.Contains("notificationLabel/textMesh: Notifications: Off", first);
        Assert.Contains("creditsWindow/label: Design Programming Art Sound  Thanks for playing!", first);
        // The first back closes the credits, the second the options: three screens, two with the options.
        Assert.Single(Regex.Matches(first, "Thanks for playing!"));
        // Sound is never pressed, so it reads On on both screens that show the options.
        Assert.Equal(2, Regex.Matches(first, "Sound: On").Count);
        Assert.Contains("[Firebase] exit_app_session_time", first);
        // No reminder is scheduled in the first run, because notifications were just switched off.
        Assert.DoesNotContain("scheduled", first);

        // The second start shows the daily reward first.
        string second = game.Run("back", "press MainPane OptionsAction", "press OptionsPane NotificationAction", "screen", "back", "back",
            "press MenuControl QuitConfirmedAction");
        Assert.Contains("Music: Off", second);
        Assert.Contains("Notifications: On", second);
        // One reminder when the quit sends the game to the background, one when the host ends.
        Assert.Equal(2, Regex.Matches(second, "scheduled #7").Count);
    }

    [Fact]
    public void TheSessionTotalsStartAgainAtTheResumeAfterAQuitButNotAtLaterOnes()
    {
        if (IsolatedGame.Run(TheSessionTotalsStartAgainAtTheResumeAfterAQuitButNotAtLaterOnes))
        {
            return;
        }
        ServicesTestGame.Start();
        GameAnalytics.Init();
        var log = new StringWriter();
        TextWriter error = Console.Error;
        Console.SetError(log);
        try
        {
            // The first quit comes before the pause, so the next resume follows a quit and
            // restarts the totals. The second pause and resume do not restart them, so the 2 fuel
            // spent between them is still counted at the final quit.
            GameAnalytics.AppWillQuit();
            Engine.Pause(true);
            Engine.Pause(false);
            PlayerData.TrySpendingFuel(2);
            Engine.Pause(true);
            Engine.Pause(false);
            GameAnalytics.AppWillQuit();
        }
        finally
        {
            Console.SetError(error);
        }
        // The trailing newline pins the amount to exactly 2, so a value such as 20 would not
        // match.
        Assert.Contains("exit_app_energy_used energy_used_amount=2" + Environment.NewLine, log.ToString());
    }

    [Fact]
    public void TheLanguageSwitchesFromTheSystemsToEnglishAndTheRivalsAreRenamed()
    {
        var game = new HostProcess().TutorialDone();
        // A Korean system locale, cleared in finally so later tests see the default.
        Environment.SetEnvironmentVariable("LC_ALL", "ko_KR.UTF-8");
        string log;
        try
        {
            // The rankings are opened once under the system language and once after the language
            // button is pressed, so the fifth rival shows as Reksu before and Rex after.
            log = game.Run("press MainPane PlayAction", "press RaceInfoBar RankingAction", "screen", "back", "back", "press MainPane OptionsAction", "screen",
                "press OptionsPane LanguageAction", "press MainPane OptionsAction", "screen", "back", "press MainPane PlayAction", "press RaceInfoBar RankingAction");
        }
        finally
        {
            Environment.SetEnvironmentVariable("LC_ALL", null);
        }
        Assert.Contains("5. Reksu  100", log);
        Assert.Contains("languageButton/languageLabel: English", log);
        Assert.Contains("languageButton/languageLabel: Korean", log);
        Assert.Contains("5. Rex  100", log);
        // The switch persists as ForceEnglish set to 1 in the prefs.
        Assert.Contains("\"ForceEnglish\":1", game.Prefs());
    }

    [Fact]
    public void TheButtonBarSlidesOpenAndBackFromWhereItSitsInItsParent()
    {
        RaceTestData.StartGame();
        var menu = new GameObject("Menu");
        menu.SetActive(false);
        MenuControl.instance = menu.AddComponent<MenuControl>();
        Transform screen = new GameObject("Screen").transform;
        // The parent sits at world x 200, so the asserts below prove the bar moves in local
        // coordinates.
        screen.position = new Vector3(200f, 0f, 0f);
        MainPane main = Object.Instantiate(Resources.Load<GameObject>("MainPane"), screen).GetComponent<MainPane>();
        main.buttonBar.localPosition = new Vector3(30f, 5f, 0f);

        main.SendMessage("ShowFinished");
        main.SendMessage("ToggleButtonBarAction");
        // Opening moves the bar to local x 151 and shows its items, and closing returns it to its
        // starting local x of 30 and hides them.
        Assert.Equal(151f, main.buttonBar.localPosition.x);
        Assert.True(main.buttonBarItems.activeSelf);
        main.SendMessage("ToggleButtonBarAction");
        Assert.Equal(30f, main.buttonBar.localPosition.x);
        Assert.False(main.buttonBarItems.activeSelf);
        Object.DestroyImmediate(main.gameObject);
    }

    [Fact]
    public void TheRaterAsksOnceAfterFiveWinsTheAgentRunsItsButtonOnceClosedAndBackClosesEach()
    {
        RaceTestData.StartGame();
        // Needed so the escape key pressed by Back reaches the open windows.
        EscapeButtonHandler.Init();
        RaterWindow rater = Object.Instantiate(Resources.Load<GameObject>("RaterWindow")).GetComponent<RaterWindow>();
        rater.Hide();
        // A new session: the rater has not asked yet.
        typeof(RaterWindow).GetField("askedThisSession", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        // At 4 wins the rater does not ask, at 5 it does, and after Back closes it a third TryShow
        // at 5 wins stays closed for the rest of the session.
        GameSessionInfo.winCount = 4;
        rater.TryShow();
        Assert.False(rater.IsActive());
        GameSessionInfo.winCount = 5;
        rater.TryShow();
        Assert.True(rater.IsActive());
        Back();
        Assert.False(rater.IsActive());
        rater.TryShow();
        Assert.False(rater.IsActive());
        GameSessionInfo.winCount = 0;

        AgentWindow agent = Object.Instantiate(Resources.Load<GameObject>("AgentWindow")).GetComponent<AgentWindow>();
        agent.Init();
        bool closedFirst = false;
        // The callback records whether the window was already closed when it ran, then reopens it,
        // so the assert shows the button closes the window before running its action.
        agent.SetButton("popup_ok", () =>
        {
            closedFirst = !agent.IsActive();
            agent.Show();
        });
        agent.Show();
        agent.SendMessage("ButtonPressed");
        Assert.True(closedFirst && agent.IsActive());
        Back();
        Assert.False(agent.IsActive());
    }

    private static void Back()
    {
        Engine.PressKey(KeyCode.Escape);
        Engine.Frame();
    }
}
