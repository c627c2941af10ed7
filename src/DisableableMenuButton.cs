using UnityEngine;

/// <summary>
/// A MenuButton that can be switched off: it then ignores presses and shows its disabled look.
/// </summary>
public class DisableableMenuButton : MenuButton
{
    public GameObject enabledGroup;
    public GameObject disabledGroup;

    private bool isEnabled = true;

    public void SetEnabled(bool enabled)
    {
        isEnabled = enabled;
        if (enabledGroup)
        {
            enabledGroup.SetActive(enabled);
        }
        if (disabledGroup)
        {
            disabledGroup.SetActive(!enabled);
        }
    }

    protected override bool CanPress()
    {
        return isEnabled && base.CanPress();
    }
}
