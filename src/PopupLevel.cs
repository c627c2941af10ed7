using System;
using UnityEngine;

/// <summary>
/// Announces a new player level and pays its reward in premium currency; the fuel mark shows when
/// the level also refilled the tank. Closing it runs the given action, which shows the next
/// pending level.
/// </summary>
public class PopupLevel : Window, IEscapeBackable
{
    public TextMesh levelDisplay;
    public TextMesh rewardDisplay;
    public GameObject rewardGroup;
    public GameObject fuelRefillGroup;

    private Action onClosed;

    public void Show(int level, PlayerLevelData data, Action onClosed)
    {
        this.onClosed = onClosed;
        levelDisplay.text = level.ToString();
        rewardGroup.SetActive(data.reward > 0);
        rewardDisplay.text = data.reward.ToString("n0", FormatHelper.numberFormatter);
        fuelRefillGroup.SetActive(data.refillFuel);
        PlayerData.AddCurrency(CurrencyType.Premium, data.reward);
        Show();
    }

    public override void Show()
    {
        base.Show();
        EscapeButtonHandler.Register(this);
    }

    public override void Hide()
    {
        base.Hide();
        EscapeButtonHandler.Deregister(this);
    }

    private void CloseAction()
    {
        Hide();
        if (onClosed != null)
        {
            onClosed();
        }
    }

    public void EscapeButtonAction()
    {
        CloseAction();
    }
}
