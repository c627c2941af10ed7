/*
 * Tests promotion offers: the starter pack after the first boss race, packs that come with a tier
 * unlock, one-time offers started by a losing streak, and the daily and special cars. Each test
 * starts from a save built by ShopTests.Save. Some run in a HostProcess fed a command script;
 * others run in an isolated in-process game driven by Program.Command and read through
 * Program.Screen. StandInStore.SetNextPurchasePaid makes the next purchase succeed, and in the
 * first test a buy without it logs the pack as not paid.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class PromotionTests
{
    /// <summary>
    /// The promos save that stands for the state after the first boss race, shared by the first
    /// three tests' saves.
    /// </summary>
    private const string AfterFirstBossRace = "version=1|main=;;;;|starterpacks=1...0.1";

    [Fact]
    public void AfterTheFirstBossRaceTheMainMenuRefillsFuelOnceThenShowsTheStarterPackLeftUnpaid()
    {
        var game = new HostProcess();
        // Written before Run so the game loads this save when it starts.
        File.WriteAllText(game.prefsPath, ShopTests.Save(AfterFirstBossRace, "", 0));

        // The popup's Button1 accepts the free refill, the buy is left unpaid, and the pack window
        // is then reopened from the main pane's button.
        string output = game.Run("screen", "press CharacterPopup Button1Action", "press MainPane DealerAction", "back", "screen",
            "press StarterPackGroup BuyAction", "press PromoPackWindow HideAction", "press MainPane StarterPackAction", "screen",
            "press PromoPackWindow HideAction", "quit");
        Assert.Contains("Your fuel has been refilled for free!", output);
        Assert.Contains("starterPackGroup/carNameDisplay: Flash Roadster", output);
        Assert.Contains("starterPackGroup/currency1Display/textMesh: <sprite name=\"cash\"> 20,000", output);
        Assert.Contains("starterPackGroup/priceDisplay: 4.99 USD", output);
        // Only the timer's prefix is checked, so the last seconds digit may vary with how long the
        // run takes.
        Assert.Contains("starterPackGroup/timerDisplay/display: 47:59:5", output);
        Assert.Contains("[Store] starterpack_1 not paid", output);
        // Shown by the main menu, then opened again from its button.
        Assert.Equal(2, Regex.Matches(output, "titleDisplay/textMesh: STARTER PACK").Count);
        Assert.DoesNotContain("Exception", output);
        string saved = game.Prefs();
        // The saved state records that the free fuel was used, and the fuel value is saved as 10.
        Assert.Contains("freefuel=1|starterpacks=-1.starterpack_1.", saved);
        Assert.Contains("\"NEW_LOCAL_FUEL_VAL\":10", saved);
        Assert.Contains("2.10000.25.", saved);
    }

    [Fact]
    public void ATierUnlockBringsTheTiersPackTheBossCarAndALootboxOfferAndBoughtPacksGiveWhatTheyHold()
    {
        if (IsolatedGame.Run(ATierUnlockBringsTheTiersPackTheBossCarAndALootboxOfferAndBoughtPacksGiveWhatTheyHold))
        {
            return;
        }
        IsolatedGame.Start(ShopTests.Save(AfterFirstBossRace, ""));
        PromotionManager promos = PromotionManager.Instance;
        Assert.Equal("starterpack_1", promos.currentStarterPackId);

        // Unlocking tier 2 switches the pack to starterpack_2, sets the pending boss car tier,
        // opens the tier 2 lootbox offer and makes car 22 the special car.
        RaceManager.Instance.UnlockTier(2);
        Assert.Equal("starterpack_2", promos.currentStarterPackId);
        Assert.Equal(1, promos.PendingBossCarTier);
        Assert.Equal("lootbox_offer_tier_2", promos.GetActiveSpecialLootboxOffer().id);
        Assert.Equal("22", promos.GetCurrentSpecialPromoCar());

        Program.Command("press", "MainPane", "StarterPackAction");
        // After the paid buy, car 22 becomes the current car and cash is 50000, while premium is
        // only checked within a range alongside the Premium Chest unpack window.
        StandInStore.SetNextPurchasePaid();
        Program.Command("press", "StarterPackGroup", "BuyAction");
        Assert.Equal("22", CarManager.Instance.CurrentPlayerCarId);
        Assert.Equal(50000, (int)PlayerData.Cash);
        Assert.InRange((int)PlayerData.PremiumCurrency, 85, 125);
        Assert.Contains("lootboxUnpackWindow/titleDisplay/textMesh: Premium Chest", Program.Screen());
        Assert.Equal(PaneType.Garage, MenuControl.instance.GetCurrentPaneType());
        Assert.False(promos.HasStarterPackActive());
        // Money spent in the store leaves only the fallback pack.
        promos.GetNewStarterPack();
        Assert.Equal("starterpack_39", promos.currentStarterPackId);

        Program.Command("press", "LootboxUnpackWindow", "CloseAction");
        // Shown only after the unpack window is closed; Engine.Run lets the pane finish showing
        // before its screen is read.
        MenuControl.instance.ShowPendingBossCar();
        Engine.Run(1f);
        Assert.Contains("bossCarPane/priceDisplay: 2.99 USD", Program.Screen());
        StandInStore.SetNextPurchasePaid();
        Program.Command("press", "BossCarPane", "BuyAction");
        Assert.True(CarManager.Instance.IsCarOwned("71"));
        Assert.Equal(PaneType.Garage, MenuControl.instance.GetCurrentPaneType());
        // Buying the boss car clears the pending tier.
        Assert.Null(promos.PendingBossCarTier);
    }

    [Fact]
    public void ALosingStreakStartsAnOfferThatTheMainMenuShowsAndThatEndsWhenBoughtOrWhenItsHoursAreUp()
    {
        if (IsolatedGame.Run(ALosingStreakStartsAnOfferThatTheMainMenuShowsAndThatEndsWhenBoughtOrWhenItsHoursAreUp))
        {
            return;
        }
        IsolatedGame.Start(ShopTests.Save("", ""));
        // Losing the current race of tier 1's influence group three times starts the losing-streak
        // offer.
        RaceData race = RaceManager.Instance.GetTierData(1).influenceRaceGroup.GetCurrentRace();
        for (int i = 0; i < 3; i++)
        {
            RaceManager.Instance.RaceFinished(race, false);
        }
        // Going to the dealer and back returns to the main menu, which then shows the offer
        // prompt.
        Program.Command("press", "MainPane", "DealerAction");
        Program.Command("press", "InfoBar", "BackAction");
        Assert.Contains("Having a rough time?", Program.Screen());
        Program.Command("press", "CharacterPopup", "Button1Action");
        string screen = Program.Screen();
        Assert.Matches("oneTimeGroup/rewardDisplay/textMesh: <sprite name=\"cash\"> 5,000 +<sprite name=\"gold\"> 10", screen);
        Assert.Contains("oneTimeGroup/timerDisplay/display: 11:59:5", screen);

        StandInStore.SetNextPurchasePaid();
        Program.Command("press", "OneTimeOfferPackGroup", "BuyAction");
        Assert.Equal(15000, (int)PlayerData.Cash);
        Assert.Equal(35, (int)PlayerData.PremiumCurrency);
        // Once bought, no pack offer stays active, and a further loss queues no new one-time
        // offer.
        Assert.False(PromotionManager.Instance.IsAnyPackOfferActive());
        RaceManager.Instance.RaceFinished(race, false);
        Assert.False(PromotionManager.Instance.HasAnyOneTimeOfferToActivate());

        // An offer whose hours are up asks before it is closed for good.
        PromotionManager.Instance.DebugStartOneTimeOffer("offer_losestreak_2", 0);
        Program.Command("press", "MainPane", "StarterPackAction");
        Program.Command("press", "PromoPackWindow", "HideAction");
        Assert.Contains("Are you sure you want to leave this offer?", Program.Screen());
        Program.Command("press", "CharacterPopup", "Button1Action");
        Assert.False(PromotionManager.Instance.IsAnyPackOfferActive());

        // An offer bought while another remains shows the window again; closed, it handles no purchase.
        PromotionManager.Instance.DebugStartOneTimeOffer("offer_losestreak_3");
        PromotionManager.Instance.DebugStartOneTimeOffer("offer_losestreak_4");
        Program.Command("press", "MainPane", "StarterPackAction");
        StandInStore.SetNextPurchasePaid();
        Program.Command("press", "OneTimeOfferPackGroup", "BuyAction");
        Program.Command("press", "PromoPackWindow", "HideAction");
        // ItemPurchasedEvent is a private static on StoreManager; its invocation list is read
        // through reflection to show that a hidden PromoPackWindow leaves no handler subscribed.
        var handlers = (Delegate)typeof(StoreManager).GetField("ItemPurchasedEvent", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        Assert.DoesNotContain(handlers.GetInvocationList(), handler => handler.Target is PromoPackWindow);
    }

    [Fact]
    public void TheDailyCarFollowsTheDateTheSpecialCarTheTierAndPaysItsBonusAndCarsDeliveredStartOffers()
    {
        ServicesTestGame.Start();
        PromotionManager promos = PromotionManager.Instance;
        Assert.Equal("13", promos.GetCurrentSpecialPromoCar());

        // A date of today's midnight is kept as saved, while one minute before today is replaced
        // by a date no earlier than today.
        foreach (DateTime start in new[] { DateTime.Today, DateTime.Today.AddMinutes(-1) })
        {
            SaveManager.Instance.SetString("Promos", "version=1|main=11;21;31;41;51|date=" + start.Ticks);
            promos.Load();
            long date = long.Parse(Regex.Match(SaveManager.Instance.GetString("Promos"), "date=(\\d+)").Groups[1].Value);
            Assert.Equal(start == DateTime.Today, date == start.Ticks);
            Assert.True(date >= DateTime.Today.Ticks);
        }

        // The special car bought while it is shown pays its cash bonus.
        int cash = PlayerData.Cash;
        promos.ShownSpecialPromoCar();
        CarManager.Instance.BuyCar("13", true);
        Assert.Equal(cash + 37500, (int)PlayerData.Cash);

        // A blueprint car delivered starts its offer and the lootbox offer of its tier.
        CarManager.Instance.GetCar("22").blueprintCount = 1;
        CarManager.Instance.BuyCar("22", true);
        Assert.Equal("offer_blueprint_1", promos.GetOneTimeOfferToActivate());
        Assert.Equal("lootbox_offer_car_2", promos.GetActiveSpecialLootboxOffer().id);
    }
}
