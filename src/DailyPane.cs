using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The chain of daily races: each day's race with its reward, fuel cost and state, the time until
/// the next one can be raced, and the button that races the current one. A daily race just won
/// gets its busted stamp animated.
/// </summary>
public class DailyPane : Pane
{
    public Transform listParent;
    public float itemHeight = 120f;
    public TimerDisplay cooldownDisplay;
    public GameObject raceButton;

    private readonly List<DailyListItem> items = new List<DailyListItem>();
    private Race finishedRace;

    /// <summary>
    /// Runs as the menu starts, before the race it returned from is cleared.
    /// </summary>
    public override void Init()
    {
        base.Init();
        finishedRace = Race.current;
        DailyRaceData[] races = RaceManager.Instance.GetDailyRaceGroup(1).races;
        for (int i = 0; i < races.Length; i++)
        {
            DailyListItem item = DailyListItem.CreateDaily();
            item.transform.parent = listParent;
            item.transform.localPosition = new Vector3(0f, -i * itemHeight, 0f);
            item.SetPressedAction(ItemPressed);
            items.Add(item);
        }
    }

    protected override void WillShow()
    {
        base.WillShow();
        Refresh();

        if (finishedRace != null && finishedRace.RaceVariant == RaceVariant.Daily && finishedRace.HasPlayerWon())
        {
            int wonIndex = DailyManager.Instance.CurrentRaceIndex - 1;
            if (wonIndex >= 0 && wonIndex < items.Count)
            {
                items[wonIndex].SetAnimatedBusted();
            }
        }
        finishedRace = null;
    }

    public override void Refresh()
    {
        base.Refresh();
        DailyManager dailyManager = DailyManager.Instance;
        DailyRaceData[] races = RaceManager.Instance.GetDailyRaceGroup(1).races;
        for (int i = 0; i < items.Count; i++)
        {
            items[i].SetDaily(races[i], dailyManager.GetRaceState(i));
        }

        bool canRace = dailyManager.CanRace();
        raceButton.SetActive(canRace);
        int cooldown = dailyManager.CooldownSeconds;
        if (cooldown > 0)
        {
            cooldownDisplay.Set(cooldown);
            this.Reinvoke(Refresh, cooldown + 1);
        }
        else
        {
            cooldownDisplay.SetActive(false);
        }
    }

    protected override void HideFinished()
    {
        base.HideFinished();
        this.CancelInvoke(Refresh);
    }

    private void ItemPressed(string day)
    {
        if (day == DailyManager.Instance.GetCurrentRace().day.ToString())
        {
            RaceAction();
        }
    }

    private void RaceAction()
    {
        if (DailyManager.Instance.CanRace())
        {
            MenuControl.instance.GoRace(DailyManager.Instance.GetCurrentRace());
        }
    }
}
