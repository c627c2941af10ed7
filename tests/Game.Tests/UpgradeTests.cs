/*
 * Car upgrade tests. A HostProcess run from a prepared save buys stages, takes a delivery, skips
 * it for gold and fits a sub-part, then reads the saved car and player strings. The other tests
 * drive PlayerCar, UpgradePane, DeliveryWindow and the level popup in a game that
 * StartMenuWithACar starts at a finished tutorial with car "11" bought. A stage that comes by
 * delivery counts as owned at once but is used only after DeliverySeconds reaches 0 and the
 * delivery's timer wakes. Buy sends a pane action and confirms the popup; the restart test splits
 * buying and arrival over two IsolatedGame runs.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class UpgradeTests
{
    [Fact]
    public void UpgradesTwoTypesTakesADeliveryForGoldRefusesADearLevelAndFitsASubPart()
    {
        var game = new HostProcess();
        // Past the tutorial with 10,000 cash, 25 gold and a rare power sub-part.
        var main = new JsonObject { ["Tut"] = "27.6.4.4.4", ["version"] = "1", ["player"] = "2.10000.25.1.0.0.0.10.0.0.100.0",
            ["playerinv"] = "{\"items\":{\"sp_1_1_3\":{\"i\":\"sp_1_1_3\",\"q\":1}}}" };
        // The save is written before Run, so the first launch starts from it. "Main" is stored as
        // a JSON string inside the file's JSON.
        File.WriteAllText(game.prefsPath, new JsonObject { ["strings"] = new JsonObject { ["Main"] = main.ToJsonString() } }.ToJsonString());

        // Buys the dealer's car, one stage of the first type shown, one tire stage and two engine
        // stages. Engine 3's delivery is skipped for gold, engine 4 is refused for lack of cash
        // (Button1 answers that notice), and the saved rare sub-part is fitted in a socket.
        string output = game.Run("press MainPane DealerAction", "press DealerPane BuyAction", "back",
            "press MainPane UpgradesAction", "press UpgradePane BuyWithCashAction", "screen", "press Popup Button2Action",
            "press UpgradeButtonGroup TiresAction", "press UpgradePane BuyWithCashAction", "press Popup Button2Action", "screen",
            "press UpgradeButtonGroup EngineAction", "press UpgradePane BuyWithCashAction", "press Popup Button2Action",
            "press UpgradePane BuyWithCashAction", "press Popup Button2Action", "screen",
            "press DeliveryWindow SkipAction", "press PopupLevel CloseAction", "press UpgradePane BuyWithCashAction", "screen",
            "press Popup Button1Action", "press SubPartSocketDisplay PressedAction", "press SubPartCard PressedAction",
            "press UpgradePane InstallSelectedSubPartAction", "screen", "quit");

        Assert.Contains("upgradePane/statDisplay/power/changeGroup/changeDisplay: 9", output);
        Assert.Contains("Buy this upgrade for <sprite name=\"cash\"> 320?", output);
        Assert.Contains("upgradePane/upgradeNameDisplay: Tires", output);
        Assert.Contains("upgradePane/statDisplay/grip/valueDisplay: 72", output);
        // Engine 3 comes in three minutes, or at once for 3 gold; the XP gained is a level.
        Assert.Contains("confirmationGroup/descriptionDisplay/textMesh: Your delivery arrives in 3:00.", output);
        Assert.Contains("upgradePane/deliveryButtonGroup/skipCostDisplay: 3", output);
        Assert.Contains("levelPopup/levelDisplay: 2", output);
        // Engine 4 costs 1,280 with 960 left.
        Assert.Contains("upgradePane/priceButtonGroup/cashPriceDisplay: 1,280", output);
        Assert.Contains("You don't have enough cash.", output);
        Assert.Contains("upgradePane/SubPartSocketDisplay(Clone)/rarityDisplay/textMesh: Rare", output);
        Assert.Contains("upgradePane/statDisplay/power/valueDisplay: 186", output);
        Assert.Contains("carDisplay/rankDisplay: 118", output);
        Assert.Contains("cashDisplay/display: 960", output);
        Assert.Contains("premiumDisplay/display: 24", output);
        Assert.DoesNotContain("Exception", output);
        Assert.DoesNotContain("Error:", output);

        // The prefs are parsed twice, as when they were written above. Car "11"'s saved string
        // must contain both upgrade records checked below.
        JsonNode saved = JsonNode.Parse(JsonNode.Parse(game.Prefs())["strings"]["Main"].GetValue<string>());
        string car = saved["PC_11"].GetValue<string>();
        Assert.Contains("{\"t\":0,\"us\":3,\"unl\":3,\"dt\":0,\"sp\":[3]}", car);
        Assert.Contains("{\"t\":5,\"us\":1,\"unl\":1,", car);
        // 120 XP: the car's 50 and each bought stage's own (10, 10, 20, 30) make level 2 with 20 over.
        Assert.StartsWith("2.960.24.2.20.", saved["player"].GetValue<string>());
        // Fitting used up the single rare sub-part, so the items map is empty.
        Assert.Equal("{\"items\":{}}", saved["playerinv"].GetValue<string>());
    }

    [Fact]
    public void AStageWithADeliveryIsOwnedAtOnceButFittedWhenItArrives()
    {
        ServicesTestGame.Start();
        CarManager.Instance.BuyCar("11", true);
        PlayerCar car = CarManager.Instance.GetPlayerCar("11");
        // Stock time and rating are read before any upgrade, so the stage 2 changes can be
        // measured against them.
        int stockTime = car.GetSimdQuarterTime();
        int stockRating = car.GetRating();

        // Stage 2 is fitted at once: it becomes the used stage, stage 3 becomes available, the
        // rating rises by 6 and the time from GetSimdQuarterTime falls.
        car.SetOwnedUpgradeStage(UpgradeType.Engine, 2);
        Assert.Equal(2, car.GetUsedUpgradeStage(UpgradeType.Engine));
        Assert.Equal(3, car.GetMaxAvailableUpgradeStage(UpgradeType.Engine));
        Assert.Equal(stockRating + 6, car.GetRating());
        Assert.True(car.GetSimdQuarterTime() < stockTime);

        // Stage 3 comes by delivery. After RefreshPendingUpgradeDeliveries it counts as owned by
        // default but not by GetMaxOwnedStage with false, and it is not yet used.
        car.SetOwnedUpgradeStage(UpgradeType.Engine, 3);
        CarManager.Instance.RefreshPendingUpgradeDeliveries();
        Assert.True(car.IsUpgradeBeingDelivered(UpgradeType.Engine));
        Assert.Equal(3, car.GetMaxOwnedStage(UpgradeType.Engine));
        Assert.Equal(2, car.GetMaxOwnedStage(UpgradeType.Engine, false));
        Assert.Equal(3, car.GetMaxAvailableUpgradeStage(UpgradeType.Engine));
        // The timer wakes after the delivery time, but the clock says the parts are not there yet.
        Engine.Run(182f);
        Assert.Equal(2, car.GetUsedUpgradeStage(UpgradeType.Engine));

        // Zeroing DeliverySeconds is what lets the next 182 seconds fit stage 3 and open stage 4.
        car.upgradeStatuses[UpgradeType.Engine].DeliverySeconds = 0;
        Engine.Run(182f);
        Assert.Equal(3, car.GetUsedUpgradeStage(UpgradeType.Engine));
        Assert.Equal(4, car.GetMaxAvailableUpgradeStage(UpgradeType.Engine));
    }

    /// <summary>The menu as the host starts it, in this process, with a car bought and its upgrades shown.</summary>
    static UpgradePane StartMenuWithACar()
    {
        // Uses the same finished tutorial string "27.6.4.4.4" that the HostProcess test writes.
        // Car "11" is bought with true, and the upgrade pane gets a second of frames before it is
        // returned.
        IsolatedGame.Start("{\"strings\":{\"Main\":\"{\\\"Tut\\\":\\\"27.6.4.4.4\\\",\\\"version\\\":\\\"1\\\"}\"}}");
        CarManager.Instance.BuyCar("11", true);
        MenuControl.instance.ShowUpgrades();
        Engine.Run(1f);
        return MenuControl.instance.upgradePane;
    }

    static void Buy(UpgradePane pane, string action = "BuyWithCashAction")
    {
        // Sends the buy action, then confirms with the popup's second button, as the scripts do
        // with "press Popup Button2Action". If the purchase opens no Popup, FindObjectOfType
        // returns null and the SendMessage call throws.
        pane.SendMessage(action);
        UnityEngine.Object.FindObjectOfType<Popup>().SendMessage("Button2Action");
        Engine.Frame();
    }

    [Fact]
    public void ThePaneTakesItsLayoutOnceSoLeavingMidAnimationDoesNotShrinkTheModel()
    {
        if (IsolatedGame.Run(ThePaneTakesItsLayoutOnceSoLeavingMidAnimationDoesNotShrinkTheModel))
        {
            return;
        }
        UpgradePane pane = StartMenuWithACar();
        Buy(pane);
        // The bought stage's model grows back to the pane's size over a second; the player leaves
        // and comes back meanwhile.
        Transform pic = pane.pic.transform;
        // Right after the purchase, the stage model is below half size, partway through growing
        // back.
        Assert.True(pic.localScale.x < 0.5f);

        // Leaving and reopening within 0.2 seconds, then buying again and waiting two seconds,
        // must still end at full scale with engine stage 2 in use.
        MenuControl.instance.GoBack();
        Engine.Run(0.1f);
        MenuControl.instance.ShowUpgrades();
        Engine.Run(0.1f);
        Buy(pane);
        Engine.Run(2f);

        Assert.Equal(Vector3.one, pic.localScale);
        Assert.Equal(2, CarManager.Instance.CurrentPlayerCar.GetUsedUpgradeStage(UpgradeType.Engine));
    }

    [Fact]
    public void APartUnfocusedInThePickerTakesAwayTheInstallButton()
    {
        if (IsolatedGame.Run(APartUnfocusedInThePickerTakesAwayTheInstallButton))
        {
            return;
        }
        UpgradePane pane = StartMenuWithACar();
        Buy(pane);
        // Adds the same rare sub-part item that the HostProcess test saves, so the picker has a
        // card to show.
        PlayerData.AddItem("sp_1_1_3", 1);
        Program.Command("press", "SubPartSocketDisplay", "PressedAction");
        Program.Command("press", "SubPartCard", "PressedAction");
        // GameObject.Find returns only active objects. The install button is found after the card
        // is picked and is gone after the second press unpicks it.
        Assert.NotNull(GameObject.Find("subPartInstallButton"));
        Program.Command("press", "SubPartCard", "PressedAction");
        Assert.Null(GameObject.Find("subPartInstallButton"));
    }

    [Fact]
    public void TheTopStageBoughtWithGoldComesWithoutItsDeliveryAndReportsItsAchievement()
    {
        if (IsolatedGame.Run(TheTopStageBoughtWithGoldComesWithoutItsDeliveryAndReportsItsAchievement))
        {
            return;
        }
        UpgradePane pane = StartMenuWithACar();
        PlayerCar car = CarManager.Instance.CurrentPlayerCar;
        // Owning stage 4 makes the premium buy below take stage 5.
        car.SetOwnedUpgradeStage(UpgradeType.Engine, 4, true);
        pane.SetUpgrade(UpgradeType.Engine);
        int rating = car.GetRating();
        // Achievement "24" is first checked as locked, so its unlock is shown to come from this
        // purchase, while "29" must stay locked.
        Assert.False(AchievementManager.Instance.achievements["24"].unlocked);

        Buy(pane, "BuyWithPremiumAction");
        Assert.Equal(5, car.GetUsedUpgradeStage(UpgradeType.Engine));
        Assert.False(car.IsUpgradeBeingDelivered(UpgradeType.Engine));
        Assert.False(MenuControl.instance.deliveryWindow.gameObject.activeSelf);
        Assert.Equal(rating + 3, car.GetRating());
        Assert.Equal(15, (int) PlayerData.PremiumCurrency);
        Assert.True(AchievementManager.Instance.achievements["24"].unlocked);
        Assert.False(AchievementManager.Instance.achievements["29"].unlocked);
    }

    [Fact]
    public void ASwipeWiderThanItsShareOfTheScreenStepsTheUpgradeTypeAndAShortOneDoesNot()
    {
        if (IsolatedGame.Run(ASwipeWiderThanItsShareOfTheScreenStepsTheUpgradeTypeAndAShortOneDoesNot))
        {
            return;
        }
        UpgradePane pane = StartMenuWithACar();
        UpgradeSwipe swipe = pane.gameObject.AddComponent<UpgradeSwipe>();
        swipe.control = pane;
        // A drag is measured against this share of the screen: here 0.2.
        swipe.screenPercentThreshold = 0.2f;
        // Pointer down at from, one frame, then OnTouchDown; pointer up at to, one frame, then
        // OnTouchUp. Only x changes, and y stays at 300.
        Action<float, float> drag = (from, to) =>
        {
            Engine.SetPointer(new Vector2(from, 300f), true);
            Engine.Frame();
            swipe.OnTouchDown();
            Engine.SetPointer(new Vector2(to, 300f), false);
            Engine.Frame();
            swipe.OnTouchUp();
        };

        // A 300-pixel drag right shows Gearbox, a 100-pixel drag left changes nothing, and a
        // 700-pixel drag left steps on to Engine.
        drag(100f, 400f);
        Assert.Equal("Gearbox", pane.upgradeNameDisplay.text);
        drag(400f, 300f);
        Assert.Equal("Gearbox", pane.upgradeNameDisplay.text);
        drag(800f, 100f);
        Assert.Equal("Engine", pane.upgradeNameDisplay.text);
    }

    [Fact]
    public void PendingLevelsComeOnePopupALevelEachPayingItsReward()
    {
        if (IsolatedGame.Run(PendingLevelsComeOnePopupALevelEachPayingItsReward))
        {
            return;
        }
        StartMenuWithACar();
        int premium = PlayerData.PremiumCurrency;
        PlayerLevelData[] levels = GameData.instance.levels;
        // XP for exactly the first two levels leaves two levels pending. If each level needed 100,
        // the 200 added would take level 1 to level 3.
        PlayerData.AddExp(levels[0].xpToNextLevel + levels[1].xpToNextLevel);

        MenuControl.instance.AwardPendingLevels();
        PopupLevel popup = MenuControl.instance.levelPopup;
        Assert.Equal("2", popup.levelDisplay.text);
        // Closing the first popup keeps the same popup open on the next level. It hides only after
        // the second close and a second of frames.
        popup.SendMessage("CloseAction");
        Assert.True(popup.gameObject.activeSelf);
        Assert.Equal("3", popup.levelDisplay.text);
        popup.SendMessage("CloseAction");
        Engine.Run(1f);

        Assert.False(popup.gameObject.activeSelf);
        Assert.Equal(3, (int) PlayerData.Level);
        // Each level shown pays its own reward, so the gold gained is levels[0].reward plus
        // levels[1].reward.
        Assert.Equal(premium + levels[0].reward + levels[1].reward, (int) PlayerData.PremiumCurrency);
    }

    [Fact]
    public void TheDeliveryWindowClosesWhenTheTimeIsUpSkipsOnlyForGoldAndShowsAnArrivedCarWithTheWayToIt()
    {
        if (IsolatedGame.Run(TheDeliveryWindowClosesWhenTheTimeIsUpSkipsOnlyForGoldAndShowsAnArrivedCarWithTheWayToIt))
        {
            return;
        }
        UpgradePane pane = StartMenuWithACar();
        // Spending the whole gold balance leaves none, so the skip below is refused.
        PlayerData.TrySpendingCurrency(CurrencyType.Premium, PlayerData.PremiumCurrency);
        PlayerCar car = CarManager.Instance.CurrentPlayerCar;
        DeliveryWindow window = MenuControl.instance.deliveryWindow;
        // With stage 2 owned, the next cash buy is stage 3, which comes by delivery and opens the
        // window.
        car.SetOwnedUpgradeStage(UpgradeType.Engine, 2, true);
        pane.SetUpgrade(UpgradeType.Engine);
        Buy(pane);
        Assert.True(window.gameObject.activeSelf);
        // The countdown starts from the time left, not a second under it.
        Assert.Equal(FormatHelper.FormatSeconds(car.UpgradeDeliverySeconds(UpgradeType.Engine)), pane.deliveryButtonGroup.timerDisplay.display.text);
        // 181 seconds covers the engine delivery, shown as 3:00 in the HostProcess test, and the
        // window closes by itself.
        Engine.Run(181f);
        Assert.False(window.gameObject.activeSelf);

        car.SetOwnedUpgradeStage(UpgradeType.Tires, 2, true);
        pane.SetUpgrade(UpgradeType.Tires);
        Buy(pane);
        // Without gold the skip is refused: the window closes, the tires stay on delivery and the
        // not-enough-gold notice shows.
        window.SkipAction();
        Engine.Run(1f);
        Assert.False(window.gameObject.activeSelf);
        Assert.True(car.IsUpgradeBeingDelivered(UpgradeType.Tires));
        Assert.Contains("You don't have enough gold.", Program.Screen());

        // A car on its way: the clock says it is there when the delivery's timer wakes.
        CarManager.Instance.BuyCar("21", false);
        // Sets the private deliveryDate to now by reflection. If the field is renamed, GetField
        // returns null and SetValue throws NullReferenceException.
        typeof(PlayerCar).GetField("deliveryDate", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(CarManager.Instance.GetPlayerCar("21"), DateTime.Now);
        // 301 seconds lets the car delivery's timer wake. The window then shows its delivered
        // group, and ShowMe opens Customize with car "21" current.
        Engine.Run(301f);
        Assert.True(window.gameObject.activeSelf && window.deliveredGroup.activeSelf);
        window.ShowMeAction();
        Engine.Run(1f);
        Assert.Equal(PaneType.Customize, MenuControl.instance.GetCurrentPaneType());
        Assert.Equal("21", CarManager.Instance.CurrentPlayerCarId);
    }

    [Fact]
    public void AStageOnItsWayAtARestartIsFittedWhenItArrivesAndShownWithTheWayToIt()
    {
        // Both runs must return true. The second relies on what the first saved, because it
        // expects the gearbox purchase on car "11" without buying anything.
        Assert.True(IsolatedGame.Run(BuyAStageWithADeliveryAndQuit));
        Assert.True(IsolatedGame.Run(RestartAndLetItArrive));
    }

    static void BuyAStageWithADeliveryAndQuit()
    {
        UpgradePane pane = StartMenuWithACar();
        // Owning gearbox stage 3 makes the buy below take stage 4 by delivery. The game quits
        // while that delivery is still pending.
        CarManager.Instance.CurrentPlayerCar.SetOwnedUpgradeStage(UpgradeType.Gearbox, 3, true);
        pane.SetUpgrade(UpgradeType.Gearbox);
        Buy(pane);
        Engine.Quit();
    }

    static void RestartAndLetItArrive()
    {
        Program.Start();
        PlayerCar car = CarManager.Instance.GetPlayerCar("11");
        DeliveryWindow window = MenuControl.instance.deliveryWindow;
        // Stage 3 is still in use after the restart because stage 4 is on its way.
        Assert.Equal(3, car.GetUsedUpgradeStage(UpgradeType.Gearbox));
        // The clock says the gearbox is there; the delivery's timer wakes after its four minutes.
        car.upgradeStatuses[UpgradeType.Gearbox].DeliverySeconds = 0;
        Engine.Run(242f);
        Assert.Equal(4, car.GetUsedUpgradeStage(UpgradeType.Gearbox));
        Assert.True(window.gameObject.activeSelf && window.deliveredGroup.activeSelf);
        // ShowMe opens the upgrade pane on the delivered type and stage, Gearbox at Stage 4.
        window.ShowMeAction();
        Engine.Run(1f);
        Assert.Equal("Gearbox", MenuControl.instance.upgradePane.upgradeNameDisplay.text);
        Assert.Equal("Stage 4", MenuControl.instance.upgradePane.stageDisplay.label.text);

    }
}
