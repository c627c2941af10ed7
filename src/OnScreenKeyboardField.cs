/*
 * Bridges a TextMeshBox display to the device's on-screen keyboard, copying typed text into the
 * public text field and the display each frame while a keyboard is open. ToggleKeyboard opens or
 * closes the keyboard and enables the component only while Update has something to poll. A
 * confirmed entry closes the keyboard and then invokes the registered done callbacks.
 */
using System;
using UnityEngine;

public class OnScreenKeyboardField : MonoBehaviour
{
    public string text;
    public int maxLength;
    private TouchScreenKeyboard tsk;
    private Action onDoneCallback;

    public TextMeshBox display;

    void Start()
    {
        // Stays disabled, so Update does not run, until a keyboard is open; in the editor it stays
        // enabled but Update returns at once.
        enabled = tsk != null || Application.isEditor;
    }

    public void SetText(string text)
    {
        this.text = text;
        display.SetText(text);
    }

    public void ToggleKeyboard(bool active)
    {
        if (active)
        {
            TouchScreenKeyboard.hideInput = true;
            tsk = TouchScreenKeyboard.Open(text, TouchScreenKeyboardType.Default, false, false, false, false);
            if (tsk != null || Application.isEditor)
            {
                enabled = true;
            }
            TrimInputAndDisplay();
        }
        else
        {
            if (tsk != null)
            {
                tsk.active = false;
            }
            enabled = false;
            tsk = null;
        }
    }

    void Update()
    {
        if (Application.isEditor || tsk == null)
        {
            return;
        }

        TrimInputAndDisplay();

        // A confirmed keyboard shuts down, then calls the done callbacks once, even when it closed
        // in the same frame; a cancelled or otherwise closed keyboard shuts down without them.
        if (tsk.done && !tsk.wasCanceled)
        {
            ToggleKeyboard(false);
            InputDone();
        }
        else if (!tsk.active || tsk.wasCanceled)
        {
            ToggleKeyboard(false);
        }
    }

    private void TrimInputAndDisplay()
    {
        if (Application.isEditor)
        {
            return;
        }

        if (tsk != null)
        {
            // A maxLength of zero or less means no limit. Otherwise, for example, 15 typed
            // characters with maxLength 12 are cut to 12 and written back to the keyboard.
            if (maxLength > 0 && tsk.text.Length > maxLength)
            {
                tsk.text = tsk.text.Substring(0, maxLength);
            }

            text = tsk.text;
        }

        display.SetText(text);
    }

    public void AddDoneCallback(Action action)
    {
        onDoneCallback += action;
    }

    public void RemoveDoneCallback(Action action)
    {
        onDoneCallback -= action;
    }

    private void InputDone()
    {
        if (onDoneCallback != null)
        {
            onDoneCallback();
        }
    }
}
