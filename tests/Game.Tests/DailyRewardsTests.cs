/*
 * Drives the daily reward streak by claiming, then moving the saved last claim back whole days and
 * reloading, so the next claim sees one or two days passed.
 */
using System.Collections.Generic;
using MIVEFEN.LitJson;
using Xunit;

public class DailyRewardsTests
{
    static void PretendLastClaimWasDaysAgo(int days)
    {
        Dictionary<string, int> save = JsonMapper.ToObject<Dictionary<string, int>>(SaveManager.Instance.GetString("dailyrewards"));
        save["lastClaimDay"] -= days;
        SaveManager.Instance.SetString("dailyrewards", JsonMapper.ToJson(save));
        DailyRewardsManager.Instance.Load();
    }

    [Fact]
    public void ADayInARowGivesTheNextRewardWithItsItemAndAMissedDayStartsOver()
    {
        FreshGame.Start();
        DailyRewardsManager daily = DailyRewardsManager.Instance;
        daily.ClaimForToday();

        PretendLastClaimWasDaysAgo(1);
        Assert.True(daily.ClaimForToday());
        // 100 from the first claim plus 200 from the second, which also gives its item.
        Assert.Equal(300, (int) PlayerData.Cash);
        Assert.Equal(1, PlayerData.GetItemQuantity("sp_1_1_1"));

        PretendLastClaimWasDaysAgo(2);
        // Two days back breaks the streak: CurrentDay returns to 0 and the claim pays 100 again,
        // 300 + 100 = 400.
        Assert.Equal(0, daily.CurrentDay);
        Assert.True(daily.ClaimForToday());
        Assert.Equal(400, (int) PlayerData.Cash);
    }
}
