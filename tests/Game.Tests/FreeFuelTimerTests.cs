/*
 * Checks the free fuel countdown: none with a full tank, then timing from a saved refill start.
 */
using System;
using System.Collections.Generic;
using MIVEFEN.LitJson;
using UnityEngine;
using Xunit;

public class FreeFuelTimerTests
{
    static void SpendFuelAndPretendTheRefillStartedSecondsAgo(int fuel, int seconds)
    {
        PlayerData.TrySpendingFuel(fuel);
        Dictionary<string, DateTime> save = new Dictionary<string, DateTime> { { "refillStart", DateTime.Now.AddSeconds(-seconds) } };
        PlayerPrefs.SetString("freefuel", JsonMapper.ToJson(save));
    }

    [Fact]
    public void AFullTankHasNoCountdownAndSpentFuelComesBackOneUnitAnInterval()
    {
        FreshGame.Start();
        Assert.Equal(-1, FreeFuelTimer.Instance.NextRefillSeconds);
        PlayerData.TrySpendingFuel(1);
        Assert.InRange(FreeFuelTimer.Instance.NextRefillSeconds, 599, 600);

        FreshGame.Start();
        // With the 600-second interval FreshGame sets, 1500 s is two units plus 300 s: fuel is 10
        // - 3 + 2 = 9, with 300 s left.
        SpendFuelAndPretendTheRefillStartedSecondsAgo(3, 1500);
        Assert.InRange(FreeFuelTimer.Instance.NextRefillSeconds, 299, 300);
        Assert.Equal(9, (int) PlayerData.Fuel);
    }
}
