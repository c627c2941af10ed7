using MIVEFEN.Localization;
using UnityEngine;

/// <summary>
/// A popup's button. It sends its popup "Button1Action", "Button2Action", ... by its place, and is
/// pressable whatever the tutorial allows, so a tutorial popup can always be answered.
/// </summary>
public class PopupButton : MenuButton
{
    public enum Variant
    {
        Orange,
        Grey,
        Green
    }

    public TMLocalizedLabel label;
    public GameObject orangeBackground;
    public GameObject greyBackground;
    public GameObject greenBackground;

    public void Set(Popup popup, int index, PopupButtonParams parameters)
    {
        name = "Button" + (index + 1);
        target = popup.gameObject;
        methodName = name + "Action";
        label.Refresh(parameters.labelId);
        orangeBackground.SetActive(parameters.variant == Variant.Orange);
        greyBackground.SetActive(parameters.variant == Variant.Grey);
        greenBackground.SetActive(parameters.variant == Variant.Green);
    }

    protected override bool CanPress()
    {
        return MenuControl.InputEnabled;
    }
}
