/*
 * Lets the player pick which car part to upgrade from a row of UpgradeButtons. Each of the seven
 * action methods passes its fixed UpgradeType through ButtonPressed to the UpgradePane's
 * SetUpgrade.
 */
using UnityEngine;

public class UpgradeButtonGroup : MonoBehaviour
{
    public UpgradePane control;

    public UpgradeButton[] buttons;

    public void SetUpgradeActive(UpgradeType upgradeType)
    {
        // Every button gets true as its first argument. The second is false only for the button
        // whose upgradeType matches the given type, and true for all the others.
        foreach (UpgradeButton button in this.buttons)
        {
            button.Set(true, button.upgradeType != upgradeType);
        }
    }

    private void ButtonPressed(UpgradeType upgradeType)
    {
        this.control.SetUpgrade(upgradeType);
    }

    private void TiresAction()
    {
        this.ButtonPressed(UpgradeType.Tires);
    }

    private void NitroAction()
    {
        this.ButtonPressed(UpgradeType.Nitro);
    }

    private void IntakeAction()
    {
        this.ButtonPressed(UpgradeType.Intake);
    }

    private void EngineAction()
    {
        this.ButtonPressed(UpgradeType.Engine);
    }

    private void GearboxAction()
    {
        this.ButtonPressed(UpgradeType.Gearbox);
    }

    private void TurboAction()
    {
        this.ButtonPressed(UpgradeType.Turbo);
    }

    private void BodyAction()
    {
        this.ButtonPressed(UpgradeType.Body);
    }
}
