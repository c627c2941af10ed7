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

        string second = game.Run();
        Assert.Contains("fundsDisplay/cashDisplay/display: 10,000", second);
        Assert.DoesNotContain("initialNameWindow", second);
        Assert.Contains("You're new here", second);
    }
}
