using System;
using MIVEFEN.Localization;
using UnityEngine;

/// <summary>
/// A message box opened by PopupManager: a label, a body and a row of buttons. A button closes the
/// popup (unless told not to) and then runs its action; the back key closes it and runs the action
/// given to Init. A closed popup is destroyed.
/// </summary>
public class Popup : Window, IEscapeBackable
{
    private const string ButtonPath = "Prefabs/PopupButton";

    public TMLocalizedLabel labelDisplay;
    public TMProLocalizedLabel bodyDisplay;
    public Transform buttonsParent;
    public float buttonSpacing = 260f;

    /// <summary>
    /// Set once the popup is closing, so holders of it know it no longer counts as open.
    /// </summary>
    public bool willClose;

    private Action onClose;
    private PopupButtonParams[] buttonParams = new PopupButtonParams[0];

    public void Init(Action onClose = null)
    {
        this.onClose = onClose;
        EscapeButtonHandler.Register(this);
    }

    public void HideLabel()
    {
        labelDisplay.gameObject.SetActive(false);
    }

    public void SetLabel(string localizationId)
    {
        labelDisplay.gameObject.SetActive(true);
        labelDisplay.Refresh(localizationId);
    }

    public void SetBody(string localizationId, params string[] parameters)
    {
        bodyDisplay.Refresh(localizationId, parameters);
    }

    public void SetBodyExplicit(string text)
    {
        bodyDisplay.RefreshExplicit(text);
    }

    /// <summary>
    /// Lays the buttons out in a centred row, first to last from left to right.
    /// </summary>
    public void SetButtons(params PopupButtonParams[] buttonParams)
    {
        this.buttonParams = buttonParams;
        for (int i = 0; i < buttonParams.Length; i++)
        {
            Vector3 position = new Vector3((i - (buttonParams.Length - 1) / 2f) * buttonSpacing, 0f, 0f);
            PopupButton button = CreationHelper.SpawnLocal<PopupButton>(ButtonPath, buttonsParent, position);
            button.Set(this, i, buttonParams[i]);
        }
    }

    private void Button1Action()
    {
        ButtonPressed(0);
    }

    private void Button2Action()
    {
        ButtonPressed(1);
    }

    /// <summary>
    /// Closing comes first, so an action that opens another popup is not hidden by this one.
    /// </summary>
    private void ButtonPressed(int index)
    {
        PopupButtonParams pressed = buttonParams[index];
        if (pressed.closesPopup)
        {
            Close();
        }
        if (pressed.action != null)
        {
            pressed.action();
        }
    }

    public void EscapeButtonAction()
    {
        Close();
        if (onClose != null)
        {
            onClose();
        }
    }

    /// <summary>
    /// Removes the popup without running any action.
    /// </summary>
    public void Close()
    {
        willClose = true;
        EscapeButtonHandler.Deregister(this);
        Hide();
        PopupManager.PopupClosed(this);
        Destroy(gameObject);
    }
}
