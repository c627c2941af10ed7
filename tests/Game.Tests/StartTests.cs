/*
 * Start-up tests. One drives a HostProcess through two launches: the first enters a name, and the
 * second must reuse those prefs. The other checks that an on-screen keyboard field runs its done
 * callbacks once when its keyboard reports done and inactive in the same frame.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartsFromTheLoaderToTheMainMenuAndASecondStartResumesTheSave()
    {
        var game = new HostProcess();

        string first = game.Run("press InitialNameWindow NameAction", "type Speedy", "press InitialNameWindow ConfirmAction");
        Assert.Contains("[Ads] initialized", first);
        Assert.Contains("[Notifications] ready", first);
        Assert.Contains("fundsDisplay/cashDisplay/display: 10,000", first);
        Assert.Contains("Speedy", game.Prefs());

        // This Run has no commands on the same HostProcess. The assertions need the first run's
        // saved name, so no name window shows and the tutorial's first popup opens.
        string second = game.Run();
        Assert.Contains("fundsDisplay/cashDisplay/display: 10,000", second);
        Assert.DoesNotContain("initialNameWindow", second);
        Assert.Contains("You're new here", second);
    }

    [Fact]
    public void AKeyboardThatClosesAsItConfirmsRunsTheDoneCallbacksOnce()
    {
        if (IsolatedGame.Run(AKeyboardThatClosesAsItConfirmsRunsTheDoneCallbacksOnce))
        {
            return;
        }
        IsolatedGame.Start("{}");
        Program.Command("press", "InitialNameWindow", "NameAction");
        OnScreenKeyboardField field = Object.FindObjectOfType<InitialNameWindow>().nameField;
        int done = 0;
        field.AddDoneCallback(() => done++);

        // A device's keyboard reports done and inactive in the same frame.
        Engine.TypeText("Speedy");
        ((TouchScreenKeyboard) typeof(OnScreenKeyboardField).GetField("tsk", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(field)).active = false;
        // One second of frames sees both done and inactive, yet the callback must have run exactly
        // once.
        Engine.Run(1f);
        Assert.Equal(1, done);
    }
}
