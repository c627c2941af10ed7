/*
 * Tests that a MenuButton tap reaches its target's method only when input and the tutorial allow
 * it, and how a forced pane changes the pane stack. Each button points at a Receiver whose private
 * BuyAction counts presses, and a tap is OnTouchDown followed by OnTouchUp. The first test resets
 * the engine with a fresh prefs file, puts the tutorial at its BuyCar step, then toggles input
 * suppression and shows a CarShop pane. The second test runs in an isolated game started from a
 * shop save.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class MenuButtonTests
{
    private class Receiver : MonoBehaviour
    {
        public int presses;

        /// <summary>
        /// BuyAction is private, so the button can reach it only through the name held in
        /// methodName.
        /// </summary>
        private void BuyAction()
        {
            presses++;
        }
    }

    private static MenuButton CreateButton(Receiver receiver, string actionName)
    {
        MenuButton button = new GameObject("Button").AddComponent<MenuButton>();
        button.target = receiver.gameObject;
        // Both buttons call the same method and differ only by actionName, so whether a tap counts
        // is decided by that name alone.
        button.methodName = "BuyAction";
        button.actionName = actionName;
        return button;
    }

    private static void Tap(MenuButton button)
    {
        button.OnTouchDown();
        button.OnTouchUp();
    }

    [Fact]
    public void CallsItsHandlerOnlyWhileInputIsOnAndTheTutorialAllowsIt()
    {
        // A new prefs file for each run keeps saved state from earlier runs out of this test.
        Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));
        Engine.Reset();
        GameData.Init(true);
        TutorialManager.Instance.DebugSetStep(TutorialStep.BuyCar);
        Receiver receiver = new GameObject("Pane").AddComponent<Receiver>();
        MenuButton buyButton = CreateButton(receiver, "buy_car");
        MenuButton backButton = CreateButton(receiver, "escape");
        // Cleared so that only InputSuppressed decides the first two checks.
        MenuControl.InputSuppressedByLoader = false;

        MenuControl.InputSuppressed = true;
        Tap(buyButton);
        Assert.Equal(0, receiver.presses);

        MenuControl.InputSuppressed = false;
        Tap(backButton);
        // Before any pane restricts the menu, both taps count: 0 + 2 = 2.
        Tap(buyButton);
        Assert.Equal(2, receiver.presses);

        // Showing the dealer in the BuyCar step restricts the menu to the dealer's actions.
        Pane dealer = new GameObject("Dealer").AddComponent<Pane>();
        dealer.type = PaneType.CarShop;
        GameObject menu = new GameObject("Menu");
        // The menu object is inactive when MenuControl is added, so Unity does not run its Awake,
        // and PaneShown is called by hand.
        menu.SetActive(false);
        menu.AddComponent<MenuControl>().PaneShown(dealer);
        Tap(backButton);
        // With the dealer shown, the back tap is ignored and the count stays 2, while the buy tap
        // still raises it to 3.
        Assert.Equal(2, receiver.presses);
        Tap(buyButton);
        Assert.Equal(3, receiver.presses);
    }

    [Fact]
    public void AForcedPaneIsStackedOnceAndWithoutBackTakesTheOldPanesPlace()
    {
        if (IsolatedGame.Run(AForcedPaneIsStackedOnceAndWithoutBackTakesTheOldPanesPlace))
        {
            return;
        }
        IsolatedGame.Start(ShopTests.Save());
        MenuControl menu = MenuControl.instance;
        menu.ShowPane(PaneType.CarShop);
        Engine.Run(1f);
        // Forcing CarShop while CarShop is already shown must not stack it a second time, or the
        // GoBack below would return to CarShop.
        menu.forceNextPane = PaneType.CarShop;
        menu.ShowPane(PaneType.Options);
        Engine.Run(1f);
        // Passing false shows the forced Garage without a way back, so Garage takes CarShop's
        // place and GoBack lands on Main.
        menu.forceNextPane = PaneType.Garage;
        menu.ShowPane(PaneType.Options, false);
        Engine.Run(1f);
        Assert.Equal(PaneType.Garage, menu.GetCurrentPaneType());

        menu.GoBack();
        Engine.Run(1f);
        Assert.Equal(PaneType.Main, menu.GetCurrentPaneType());
    }
}
