/*
 * Keeps the last claim time of each time lootbox in a JSON save, and draws and awards lootbox
 * drops. Init loads the save and arms a timer for the next countdown; MarkLootboxClaimed stamps
 * the time, writes the save, raises TimeLootboxStatusChangedEvent and re-arms the timer. A time
 * box's remaining wait is its cost in seconds at the player's clamped unlocked tier minus the
 * seconds since its claim. Awarding a box unpacks it, reports it to analytics and, when the menu
 * exists, hands the drops to the unpack window.
 */
using System;
using System.Collections.Generic;
using MIVEFEN.LitJson;
using UnityEngine;

/// <summary>
/// Opens lootboxes: their drops, drawn by weight, go to the wallet and the inventory, then the
/// unpack window shows them. Time lootboxes are free again when their countdown since the last
/// claim has run out.
/// </summary>
public class LootboxManager : MonoSingleton<LootboxManager>
{
    private const string PrefsKey = "lootboxes";

    /// <summary>
    /// Starts with an empty delegate, so raising it needs no null check when nobody listens.
    /// </summary>
    public static event Action TimeLootboxStatusChangedEvent = delegate { };

    private class ClaimTime
    {
        public string id;
        public DateTime time;
    }

    private class SaveContainer
    {
        public List<ClaimTime> claims = new List<ClaimTime>();
    }

    /// <summary>
    /// Starts empty, so before Load every time box reads as never claimed.
    /// </summary>
    private SaveContainer save = new SaveContainer();

    protected override void Init()
    {
        Load();
    }

    public void Load()
    {
        // LoadJson gives an empty container when nothing is saved or the JSON is broken, and every
        // time box is then claimable.
        save = Helper.LoadJson<SaveContainer>(PrefsKey);
        // Re-armed because any pending check was worked out from the previous claims.
        ScheduleClaimableCheck();
    }

    public bool AreLootboxesEnabled()
    {
        // Lootboxes stay off while the game data lists none and until the tutorial is done.
        return GameData.instance.lootboxes.Length > 0 && TutorialManager.Instance.IsDone();
    }

    public LootboxData GetLootboxData(string id)
    {
        // Null when no box has this id.
        return Array.Find(GameData.instance.lootboxes, l => l.id == id);
    }

    public bool AnyTimeLootboxClaimable()
    {
        int tier = RaceManager.Instance.ClampedUnlockedTier;
        return Array.Exists(GameData.instance.lootboxes,
            l => l.reqCurrencyType == LootboxPurchaseCurrency.Time && GetSecondsUntilLootboxClaim(l.id, tier) <= 0);
    }

    /// <summary>
    /// A box never claimed can be claimed at once.
    /// </summary>
    public int GetSecondsUntilLootboxClaim(string id, int tier)
    {
        ClaimTime claim = save.claims.Find(c => c.id == id);
        if (claim == null)
        {
            return 0;
        }
        // Measured against the local clock. E.g. a cost of 3600 at this tier with 1000 seconds
        // since the claim leaves 2600; once the seconds pass the cost, the result stays 0 rather
        // than going negative.
        int secondsSinceClaim = DateTimeUtils.GetSecondsBetweenDates(claim.time, DateTime.Now);
        return Mathf.Max(0, GetLootboxData(id).GetCost(tier) - secondsSinceClaim);
    }

    public void MarkLootboxClaimed(string id)
    {
        // An existing entry is updated in place, so each id keeps one claim entry.
        ClaimTime claim = save.claims.Find(c => c.id == id);
        if (claim == null)
        {
            claim = new ClaimTime { id = id };
            save.claims.Add(claim);
        }
        claim.time = DateTime.Now;
        // The whole container is written again on every claim.
        SaveManager.Instance.SetString(PrefsKey, JsonMapper.ToJson(save));

        // Listeners hear of the claim first; then the timer is re-armed for the new countdown.
        TimeLootboxStatusChangedEvent();
        ScheduleClaimableCheck();
    }

    public void AwardLootboxAndPlayAnimation(string id)
    {
        AwardLootboxAndPlayAnimation(GetLootboxData(id));
    }

    public void AwardLootboxAndPlayAnimation(LootboxData data)
    {
        UnpackedLootbox lootbox = Unpack(data);
        GameAnalytics.LootboxOpened(data.id);
        if (MenuControl.instance)
        {
            MenuControl.instance.lootboxUnpackWindow.Show(lootbox);
        }
    }

    /// <summary>
    /// Draws dropCount drops, each by the weights of the box's drop list, and gives them.
    /// </summary>
    private UnpackedLootbox Unpack(LootboxData data)
    {
        UnpackedLootbox lootbox = new UnpackedLootbox { lootboxId = data.id };
        int totalWeight = 0;
        foreach (LootboxData.Drop drop in data.drops)
        {
            totalWeight += drop.weight;
        }

        // When the weights sum to zero, no drops are drawn.
        for (int i = 0; i < data.dropCount && totalWeight > 0; i++)
        {
            // pick lies in 0..totalWeight-1, and each weight is subtracted until pick drops below
            // zero. E.g. with weights 3 and 1 and a pick of 3: 3-3=0, then 0-1=-1 selects the
            // second drop.
            int pick = UnityEngine.Random.Range(0, totalWeight);
            foreach (LootboxData.Drop drop in data.drops)
            {
                pick -= drop.weight;
                if (pick < 0)
                {
                    GiveDrop(drop);
                    // A drop drawn more than once is added again as the same object.
                    lootbox.allDrops.Add(drop);
                    break;
                }
            }
        }
        return lootbox;
    }

    private void GiveDrop(LootboxData.Drop drop)
    {
        switch (drop.type)
        {
            case LootboxDropType.Cash:
                PlayerData.AddCurrency(CurrencyType.Cash, drop.amount);
                break;
            case LootboxDropType.Premium:
                PlayerData.AddCurrency(CurrencyType.Premium, drop.amount);
                break;
            case LootboxDropType.Versus:
                PlayerData.AddCurrency(CurrencyType.Versus, drop.amount);
                break;
            case LootboxDropType.SubPart:
                PlayerData.AddItem(drop.itemId, drop.amount);
                break;
            case LootboxDropType.Blueprint:
                // Blueprints are added one per call, amount times.
                for (int i = 0; i < drop.amount; i++)
                {
                    CarManager.Instance.AddBlueprint(drop.itemId);
                }
                break;
        }
    }

    /// <summary>
    /// Tells the listeners when the next time box's countdown runs out.
    /// </summary>
    private void ScheduleClaimableCheck()
    {
        // Cancels the pending check first, so at most one check is waiting after this call.
        CancelInvoke("TimeLootboxBecameClaimable");
        int tier = RaceManager.Instance.ClampedUnlockedTier;
        int soonest = int.MaxValue;
        foreach (LootboxData lootbox in GameData.instance.lootboxes)
        {
            if (lootbox.reqCurrencyType == LootboxPurchaseCurrency.Time)
            {
                int seconds = GetSecondsUntilLootboxClaim(lootbox.id, tier);
                // Boxes already claimable, at 0 seconds, are skipped; only a countdown still
                // running needs a timer.
                if (seconds > 0 && seconds < soonest)
                {
                    soonest = seconds;
                }
            }
        }
        if (soonest != int.MaxValue)
        {
            // Nothing is scheduled when no time box is still counting down.
            Invoke("TimeLootboxBecameClaimable", soonest);
        }
    }

    private void TimeLootboxBecameClaimable()
    {
        // Runs when a countdown ends, then schedules the next time box still waiting.
        TimeLootboxStatusChangedEvent();
        ScheduleClaimableCheck();
    }
}
