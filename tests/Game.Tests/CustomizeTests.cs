/*
 * Runs the game through HostProcess on a save past the tutorial except for customizing. It buys a
 * car, changes colours, buys one decal, fails to buy a dearer one and checks the log and saved
 * prefs. A second run then checks that the stored decal and the remaining cash are shown.
 */
using System.IO;
using Xunit;

public class CustomizeTests
{
    [Fact]
    public void ColoursAndABoughtDecalStayOnTheCarATooDearOneIsOnlyShownAndTheTutorialFollows()
    {
        var game = new HostProcess();
        // Past the tutorial but for the customize steps, with 8,400 cash.
        File.WriteAllText(game.prefsPath, "{\"strings\":{\"Main\":\"{\\\"Tut\\\":\\\"27.6.4.1.4\\\",\\\"version\\\":\\\"1\\\",\\\"player\\\":\\\"2.8400.25.1.0.0.0.10.0.0.100.0\\\"}\"}}");

        string first = game.Run("press MainPane DealerAction", "press DealerPane BuyAction", "back",
            "press MainPane CustomizeAction", "press CustomizeCarPane NextColorAction", "press CustomizeCarPane NextColorAction",
            "press decalCycler/OptionCycler NextButtonPressed", "screen", "press CustomizeCarPane BuyDecalAction",
            "press decalCycler/OptionCycler NextButtonPressed", "press CustomizeCarPane BuyDecalAction", "screen", "press Popup Button1Action",
            "press CustomizeCarPane NextDecalColorAction", "back", "quit");
        Assert.Contains("carPane/decalPriceDisplay/textMesh: <sprite name=\"cash\"> 800", first);
        Assert.Contains("carPane/decalCycler/label: Decal 3/4", first);
        Assert.Contains("You don't have enough cash.", first);
        Assert.DoesNotContain("Exception", first);
        // The car JSON is escaped inside the prefs JSON, so backslashes are dropped and the
        // leftover u0022 escapes turned back into quotes before matching.
        string saved = game.Prefs().Replace("\\", "").Replace("u0022", "\"");
        // Two colour presses give colour 2, one decal colour press gives 1, and decal 2 is the
        // only one bought.
        Assert.Contains("\"cc\":2,\"dc\":1,\"cd\":\"2\"", saved);
        Assert.Contains("\"od\":[\"2\"]", saved);
        Assert.Contains("\"Tut\":\"27.6.4.4.4\"", saved);

        string second = game.Run("back", "press MainPane CustomizeAction", "screen");
        Assert.Contains("carPane/decalCycler/label: Decal 2/4", second);
        // 8,400 less the 800 decal leaves 800 only if the car cost 6,800.
        Assert.Contains("cashDisplay/display: 800", second);
    }
}
