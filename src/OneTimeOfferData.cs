/*
 * Serializable description of a one-time shop offer: its trigger condition and value, timing and
 * gating fields, and what it grants, a lootbox id or a Reward.
 */
using DG.Tweening;
using System;
using UnityEngine;

[Serializable]
public class OneTimeOfferData
{
    public enum Condition
    {
        BlueprintCarBuy,
        LoseStreak,
        CloseRace,
    }

    public string id;
    public Condition conditionType;
    public int conditionValue;
    public int timeHours;
    public int sessionsUntilShow;
    public int reqGameplays;
    public int reqStreak;
    public int tier;
    public string lootboxId;
    public Reward otherReward;

    public bool HasLootbox()
    {
        return !string.IsNullOrEmpty(lootboxId);
    }

    public bool HasOtherReward()
    {
        return otherReward.GetCurrencyTypeCount() != 0;
    }
    
    /// <summary>
    /// The sign of reqStreak picks the test: 3 needs a playerStreak of 3 or more, -3 needs -3 or
    /// less, and 0 always passes.
    /// </summary>
    public bool IsStreakConditionSatisfied(int playerStreak)
    {
        if (reqStreak > 0)
        {
            return playerStreak >= reqStreak;
        }
        else if (reqStreak < 0)
        {
            return playerStreak <= reqStreak;
        }
        else
        {
            return true;
        }
    }
}
