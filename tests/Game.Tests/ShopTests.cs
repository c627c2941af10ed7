using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ShopTests
{
    /// <summary>Past the tutorial with car 11, 10,000 cash, 25 gold, 100 versus points, a tier-2 lootbox offer.</summary>
    internal static string Save(string promos = "", string promos2 = null, int fuel = 10)
    {
        promos2 = promos2 ?? "{\"usedOneTimeOfferIds\":[],\"activeOneTimeOffers\":[],\"activeSpecialLootboxOffer\":{\"id\":\"lootbox_offer_tier_2\",\"endTime\":\""
            + DateTime.Now.AddHours(24).ToString("o") + "\"}}";
        string main = "{\"Tut\":\"27.6.4.4.4\",\"version\":\"1\",\"player\":\"2.10000.25.1.0.0.0.10.0.0.100.0\",\"PlayerCars\":\"11\",\"CurrentPlayerCar\":\"11\","
            + "\"Promos\":" + Quote(promos) + ",\"Promos2\":" + Quote(promos2) + "}";
        return "{\"ints\":{\"NEW_LOCAL_FUEL_VAL\":" + fuel + "},\"strings\":{\"Main\":" + Quote(main) + "}}";
    }

    private static string Quote(string text)
    {
        // Backslashes are escaped before quotes; the other order would double the backslashes
        // added for the quotes.
        return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }

    [Fact]
    public void TheShopShowsItsWindowsLeavesAnUnpaidPackUnboughtAndSellsLootboxesForWhatThePlayerHas()
    {
        var game = new HostProcess();
        File.WriteAllText(game.prefsPath, Save());

        string output = game.Run("press InfoBar ShopAction", "press ShopPane ShowCashAction", "screen", "press ShopItem ButtonAction",
            "back", "press ShopPane ShowLootboxAction", "press specialOfferItem/SpecialOfferLootboxShopItem BuyAction", "screen",
            "press Popup Button1Action", "press LootboxShopItem BuyAction", "screen", "quit");
        Assert.Contains("cashWindow/cashPage/ShopItem(Clone)/freeGroup/freeDisplay/textMesh: +30,000 <sprite name=\"cash\">", output);
        // StandInStore leaves a purchase unpaid unless SetNextPurchasePaid is called first, so the
        // pack stays unbought.
        Assert.Contains("[Store] cash_3 not paid", output);
        // Shown once: back leaves the cash window for the shop's main one, which opens the lootboxes.
        Assert.Single(Regex.Matches(output, "cashWindow/cashPage/ShopItem\\(Clone\\)/buttonLabel: 9.99 USD"));
        // "23:5" matches any minute from 23:50 on, since seconds pass between Save and the screen.
        Assert.Contains("specialOfferItem/timerDisplay/textMesh: Ends in 23:5", output);
        Assert.Contains("specialOfferItem/priceDisplay/textMesh: <sprite name=\"gold\"> 50", output);
        // 25 gold is short of the 50 price, so the special offer is refused.
        Assert.Contains("You don't have enough gold.", output);
        Assert.Contains("lootboxUnpackWindow/titleDisplay/textMesh: Versus Chest", output);
        Assert.DoesNotContain("Exception", output);
        // The first fields of the player string, holding cash and gold, are still as saved.
        Assert.Contains("2.10000.25.", game.Prefs());
    }

    [Fact]
    public void PaidPacksAndUnlimitedFuelBoughtInTheShopAreGivenReportedAndShown()
    {
        if (IsolatedGame.Run(PaidPacksAndUnlimitedFuelBoughtInTheShopAreGivenReportedAndShown))
        {
            return;
        }
        IsolatedGame.Start(Save());
        Program.Command("press", "InfoBar", "ShopAction");
        Program.Command("press", "ShopPane", "ShowCashAction");
        // Purchase reports go to Console.Error, so it is captured only around the paid press and
        // restored in finally.
        var log = new StringWriter();
        TextWriter error = Console.Error;
        Console.SetError(log);
        try
        {
            StandInStore.SetNextPurchasePaid();
            Program.Command("press", "ShopItem", "ButtonAction");
        }
        finally
        {
            Console.SetError(error);
        }
        Assert.Contains("You received: <sprite name=\"cash\"> 180,000", Program.Screen());
        // 10,000 starting cash plus the 180,000 received.
        Assert.Equal(190000, (int)PlayerData.Cash);
        Assert.True(PlayerData.IsPremium());
        Assert.Contains("shop_purchase_basic", log.ToString());
        Assert.Contains("entry_shop_soft_purchase", log.ToString());

        Program.Command("press", "Popup", "Button1Action");
        Program.Command("press", "InfoBar", "BackAction");
        Assert.NotNull(GameObject.Find("unlimitedFuelButton"));
        StandInStore.SetNextPurchasePaid();
        Program.Command("press", "ShopPane", "UnlimitedFuelAction");
        Assert.True(PlayerData.UnlimitedFuel);
        Assert.Null(GameObject.Find("unlimitedFuelButton"));
    }
}
