/// <summary>
/// A button that is shown or hidden and, while shown, pressable or not (for example the car in use,
/// or the selected upgrade tab).
/// </summary>
public class ToggleMenuButton : DisableableMenuButton
{
    public void Set(bool active, bool enabled)
    {
        SetActive(active);
        SetEnabled(enabled);
    }
}
