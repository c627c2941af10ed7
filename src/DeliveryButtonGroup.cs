using UnityEngine;

/// <summary>
/// Shown while a car or an upgrade is on its way: the time left and the premium cost of skipping
/// the wait.
/// </summary>
public class DeliveryButtonGroup : MonoBehaviour
{
    public TextMesh skipCostDisplay;
    public TimerDisplay timerDisplay;

    public void SetDelivery(int skipCost, int seconds)
    {
        skipCostDisplay.text = skipCost.ToString("n0", FormatHelper.numberFormatter);
        timerDisplay.Set(seconds);
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }
}
