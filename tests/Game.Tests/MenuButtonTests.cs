using System;
using System.IO;
using UnityEngine;
using Xunit;

public class MenuButtonTests
{
    private class Receiver : MonoBehaviour
    {
        public int presses;

        private void BuyAction()
        {
            presses++;
        }
    }

    private static MenuButton CreateButton(Receiver receiver, string actionName)
    {
        MenuButton button = new GameObject("Button").AddComponent<MenuButton>();
        button.target = receiver.gameObject;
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
        Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));
        Engine.Reset();
        GameData.Init(true);
        TutorialManager.Instance.DebugSetStep(TutorialStep.BuyCar);
        Receiver receiver = new GameObject("Pane").AddComponent<Receiver>();
        MenuButton buyButton = CreateButton(receiver, "buy_car");
        MenuButton backButton = CreateButton(receiver, "escape");
        MenuControl.InputSuppressedByLoader = false;

        MenuControl.InputSuppressed = true;
        Tap(buyButton);
        Assert.Equal(0, receiver.presses);

        MenuControl.InputSuppressed = false;
        Tap(backButton);
        Tap(buyButton);
        Assert.Equal(2, receiver.presses);

        // Showing the dealer in the BuyCar step restricts the menu to the dealer's actions.
        Pane dealer = new GameObject("Dealer").AddComponent<Pane>();
        dealer.type = PaneType.CarShop;
        GameObject menu = new GameObject("Menu");
        menu.SetActive(false);
        menu.AddComponent<MenuControl>().PaneShown(dealer);
        Tap(backButton);
        Assert.Equal(2, receiver.presses);
        Tap(buyButton);
        Assert.Equal(3, receiver.presses);
    }
}
