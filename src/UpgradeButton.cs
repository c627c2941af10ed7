/// <summary>
/// A toggle button that tells which UpgradeType it stands for.
/// </summary>
public class UpgradeButton : ToggleMenuButton
{
    public UpgradeType upgradeType;
}
