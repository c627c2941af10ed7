using UnityEngine;

/// <summary>
/// A friend in the return-favour and ask lists: the player ticks whether to send them fuel or a
/// power boost, and the box shows what was sent already.
/// </summary>
public class ReturnFavorPlayerBox : MonoBehaviour
{
    /// <summary>
    /// What the last send request was for, so its result marks the right gift as sent.
    /// </summary>
    public static bool isSendingFuel;

    public string playerId;
    public TextMesh nameDisplay;
    public GameObject sendFuelCheckbox;
    public GameObject fuelSentTxt;
    public GameObject sendPowerBoostCheckbox;
    public GameObject powerBoostSentTxt;

    public void Set(string playerId, string playerName)
    {
        this.playerId = playerId;
        nameDisplay.text = playerName;
        sendFuelCheckbox.SetActive(false);
        fuelSentTxt.SetActive(false);
        sendPowerBoostCheckbox.SetActive(false);
        powerBoostSentTxt.SetActive(false);
    }

    public void ForceFuelCheck(bool check)
    {
        sendFuelCheckbox.SetActive(check);
    }

    public void ForcePowerBoostCheck(bool check)
    {
        sendPowerBoostCheckbox.SetActive(check);
    }

    /// <summary>
    /// Called once the send request went through: a ticked box of the sent gift reads as sent.
    /// </summary>
    public void RequestSent()
    {
        if (isSendingFuel && sendFuelCheckbox.activeSelf)
        {
            sendFuelCheckbox.SetActive(false);
            fuelSentTxt.SetActive(true);
        }
        else if (!isSendingFuel && sendPowerBoostCheckbox.activeSelf)
        {
            sendPowerBoostCheckbox.SetActive(false);
            powerBoostSentTxt.SetActive(true);
        }
    }

    private void FuelCheckAction()
    {
        if (!fuelSentTxt.activeSelf)
        {
            sendFuelCheckbox.SetActive(!sendFuelCheckbox.activeSelf);
            SocialRewardsPane.instance.CheckIfAllCheckboxes(true);
        }
    }

    private void PowerBoostCheckAction()
    {
        if (!powerBoostSentTxt.activeSelf)
        {
            sendPowerBoostCheckbox.SetActive(!sendPowerBoostCheckbox.activeSelf);
            SocialRewardsPane.instance.CheckIfAllCheckboxes(false);
        }
    }
}
