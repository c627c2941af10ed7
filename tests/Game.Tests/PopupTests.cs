/*
 * Tests PopupManager popups: a button closes its popup before running its action, and a newer
 * popup hides an older one until it closes. The constructor gives each test a fresh prefs file and
 * engine, clears both input-suppression flags so taps count, and initializes PopupManager.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class PopupTests
{
    public PopupTests()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));
        Engine.Reset();
        MenuControl.InputSuppressed = false;
        MenuControl.InputSuppressedByLoader = false;
        PopupManager.Init();
    }

    [Fact]
    public void ButtonClosesThePopupThenRunsItsAction()
    {
        int noPresses = 0;
        Popup popup = PopupManager.GetCleanPopup();
        popup.Init();
        popup.SetBody("popup_no_net");
        popup.SetButtons(
            new PopupButtonParams(PopupButton.Variant.Grey, () => noPresses++, true, "popup_no"),
            new PopupButtonParams(PopupButton.Variant.Orange, () => Assert.True(popup.willClose), true, "popup_yes"));

        PopupButton[] buttons = popup.GetComponentsInChildren<PopupButton>();
        // Buttons are named in the order they were passed.
        Assert.Equal(new[] { "Button1", "Button2" }, Array.ConvertAll(buttons, b => b.name));
        buttons[1].OnTouchDown();
        buttons[1].OnTouchUp();

        Assert.Equal(0, noPresses);
        // The popup is hidden at once and destroyed only on the next frame, where Unity's == null
        // becomes true.
        Assert.False(popup.gameObject.activeSelf);
        Engine.Frame();
        Assert.True(popup == null);
    }

    [Fact]
    public void NewerPopupCoversTheOlderUntilItCloses()
    {
        bool closed = false;
        CharacterPopup first = PopupManager.GetCleanCharPopup();
        first.Init(() => closed = true);
        first.SetButtons(new PopupButtonParams(PopupButton.Variant.Green, null));
        Popup second = PopupManager.GetCleanPopup();
        second.Init();
        second.SetButtons(new PopupButtonParams(PopupButton.Variant.Green, null));
        // Opening the second popup hides the first.
        Assert.False(first.gameObject.activeSelf);

        // Closing the newer popup shows the older one again.
        second.SendMessage("Button1Action");
        Assert.True(first.gameObject.activeSelf);

        // The key is pressed before the handler is initialized, and the frame then handles it,
        // closing the character popup and running its close callback.
        Engine.PressKey(KeyCode.Escape);
        EscapeButtonHandler.Init();
        Engine.Frame();
        Assert.True(closed);
        Assert.True(first.willClose);
    }
}
