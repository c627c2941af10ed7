using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ShopTests : IDisposable
{
    private static List<KeyValuePair<FieldInfo, object>> pristine, beforeStart;

    /// <summary>The game's static state as a new process has it, taken as the tests load.</summary>
    [ModuleInitializer]
    internal static void TakePristineState()
    {
        pristine = Statics();
    }

    private static List<KeyValuePair<FieldInfo, object>> Statics()
    {
        return typeof(Global).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters)
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Where(f => !f.IsLiteral && !f.IsInitOnly).Select(f => new KeyValuePair<FieldInfo, object>(f, f.GetValue(null))).ToList();
    }

    /// <summary>Past the tutorial with car 11, 10,000 cash, 25 gold, 100 versus points, a tier-2 lootbox offer.</summary>
    internal static string Save(string promos = "", string promos2 = null, int fuel = 10)
    {
        promos2 = promos2 ?? "{\"usedOneTimeOfferIds\":[],\"activeOneTimeOffers\":[],\"activeSpecialLootboxOffer\":{\"id\":\"lootbox_offer_tier_2\",\"endTime\":\""
            + DateTime.Now.AddHours(24).ToString("o") + "\"}}";
        string main = "{\"Tut\":\"27.6.4.4.4\",\"version\":\"1\",\"player\":\"2.10000.25.1.0.0.0.10.0.0.100.0\",\"PlayerCars\":\"11\",\"CurrentPlayerCar\":\"11\","
            + "\"Promos\":" + Quote(promos) + ",\"Promos2\":" + Quote(promos2) + "}";
        return "{\"ints\":{\"NEW_LOCAL_FUEL_VAL\":" + fuel + "},\"strings\":{\"Main\":" + Quote(main) + "}}";
    }

    /// <summary>
    /// The game as the host starts it, in this process, from the given save and the static state of
    /// a new process; Stop puts back the static state (events, counters, started services) of
    /// before, for the tests after.
    /// </summary>
    internal static void Start(string save)
    {
        beforeStart = beforeStart ?? Statics();
        pristine.ForEach(field => field.Key.SetValue(null, field.Value));
        var game = new HostProcess();
        File.WriteAllText(game.prefsPath, save);
        Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", game.prefsPath);
        Engine.Reset();
        Program.Start();
    }

    internal static void Stop()
    {
        beforeStart?.ForEach(field => field.Key.SetValue(null, field.Value));
        beforeStart = null;
    }

    public void Dispose()
    {
        Stop();
    }

    private static string Quote(string text)
    {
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
        Assert.Contains("[Store] cash_3 not paid", output);
        // Shown once: back leaves the cash window for the shop's main one, which opens the lootboxes.
        Assert.Single(Regex.Matches(output, "cashWindow/cashPage/ShopItem\\(Clone\\)/buttonLabel: 9.99 USD"));
        Assert.Contains("specialOfferItem/timerDisplay/textMesh: Ends in 23:5", output);
        Assert.Contains("specialOfferItem/priceDisplay/textMesh: <sprite name=\"gold\"> 50", output);
        Assert.Contains("You don't have enough gold.", output);
        Assert.Contains("lootboxUnpackWindow/titleDisplay/textMesh: Versus Chest", output);
        Assert.DoesNotContain("Exception", output);
        Assert.Contains("2.10000.25.", game.Prefs());
    }

    [Fact]
    public void PaidPacksAndUnlimitedFuelBoughtInTheShopAreGivenReportedAndShown()
    {
        Start(Save());
        Program.Command("press", "InfoBar", "ShopAction");
        Program.Command("press", "ShopPane", "ShowCashAction");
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
