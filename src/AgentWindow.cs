/*
 * A single-instance message window whose body text and one button are filled in before it is
 * shown. Init stores the static instance and starts hidden, and SetActive registers or removes it
 * with the escape handler. Pressing the button hides the window and then runs the stored action.
 */
using System;
using MIVEFEN.Localization;

public class AgentWindow : Window, IEscapeBackable
{
    public static AgentWindow instance;

    public TMLocalizedLabel labelDisplay;
    public TMProLocalizedLabel bodyDisplay;

    public Action buttonAction;

    public TMLocalizedLabel buttonLabelDisplay;

    public void Init()
    {
        instance = this;
        Hide();
    }

    public void SetText(string labelId, string bodyId, params string[] bodyParams)
    {
        bodyDisplay.Refresh(bodyId, bodyParams);
    }

    public void SetButton(string buttonLabelId, Action buttonAction)
    {
        buttonLabelDisplay.Refresh(buttonLabelId);
        this.buttonAction = buttonAction;
    }

    public override void SetActive(bool active)
    {
        base.SetActive(active);

        if (active)
        {
            EscapeButtonHandler.Register(this);
        } else
        {
            EscapeButtonHandler.Deregister(this);
        }
    }

    void ButtonPressed()
    {
        // Hiding first means an action that shows this window again leaves it open.
        Hide();
        if (buttonAction != null)
        {
            buttonAction();
        }
    }

    public void EscapeButtonAction()
    {
        Hide();
    }

    void OnDestroy()
    {
        instance = null;
    }
}
