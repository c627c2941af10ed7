using System;

/// <summary>
/// What one popup button looks like and does; by default it closes the popup and reads "OK".
/// </summary>
public class PopupButtonParams
{
    public PopupButton.Variant variant;
    public Action action;
    public bool closesPopup;
    public string labelId;

    public PopupButtonParams(PopupButton.Variant variant, Action action, bool closesPopup = true, string labelId = "popup_ok")
    {
        this.variant = variant;
        this.action = action;
        this.closesPopup = closesPopup;
        this.labelId = labelId;
    }
}
