using UnityEngine;

/// <summary>
/// One mechanic boost offer: how many races it lasts and its premium price, or a free stamp.
/// </summary>
public class MechanicButton : MenuButton
{
    public TextMesh raceCountDisplay;
    public TextMesh priceDisplay;
    public GameObject priceGroup;
    public GameObject freeGroup;

    public void SetData(MechanicHelpData data)
    {
        raceCountDisplay.text = data.raceCount.ToString();
        priceDisplay.text = data.premiumCost.ToString("n0", FormatHelper.numberFormatter);
        priceGroup.SetActive(true);
        freeGroup.SetActive(false);
    }

    public void SetFree(MechanicHelpData data)
    {
        raceCountDisplay.text = data.raceCount.ToString();
        priceGroup.SetActive(false);
        freeGroup.SetActive(true);
    }
}
