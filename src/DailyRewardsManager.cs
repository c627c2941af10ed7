using System;
using MIVEFEN.LitJson;

/// <summary>
/// One reward a day for coming back: each day in a row gives the next reward of the list, which
/// starts over after its last day or after a missed day.
/// </summary>
public class DailyRewardsManager : MonoSingleton<DailyRewardsManager>
{
    private const string PrefsKey = "dailyrewards";

    private class SaveContainer
    {
        public int lastClaimDay = -1;
        public int daysInRow;
    }

    public bool hasRedirectedThisSession;

    private SaveContainer save = new SaveContainer();

    /// <summary>
    /// The rewards show up once the tutorial has led the player to them.
    /// </summary>
    public bool IsEnabled
    {
        get { return GameData.instance.dailyRewards.Length > 0 && TutorialManager.Instance.StepIsDone(TutorialStep.InfluenceRaceWon); }
    }

    public DailyRewardData[] Rewards
    {
        get { return GameData.instance.dailyRewards; }
    }

    /// <summary>
    /// The index in Rewards of today's reward, whether claimed yet or not.
    /// </summary>
    public int CurrentDay
    {
        get
        {
            int daysInRow = CanClaimToday() ? (Today - save.lastClaimDay == 1 ? save.daysInRow : 0) : save.daysInRow - 1;
            return daysInRow % Rewards.Length;
        }
    }

    private static int Today
    {
        get { return (int) (DateTime.Now.Date.Ticks / TimeSpan.TicksPerDay); }
    }

    protected override void Init()
    {
        Load();
    }

    public void Load()
    {
        save = Helper.LoadJson<SaveContainer>(PrefsKey);
    }

    public bool CanClaimForToday()
    {
        return IsEnabled && CanClaimToday();
    }

    public bool ShouldRedirectToPane()
    {
        return !hasRedirectedThisSession && CanClaimForToday();
    }

    /// <summary>
    /// Gives today's reward to the wallet and the inventory; false when it was claimed already.
    /// </summary>
    public bool ClaimForToday()
    {
        if (!CanClaimForToday())
        {
            return false;
        }

        DailyRewardData reward = Rewards[CurrentDay];
        save.daysInRow = Today - save.lastClaimDay == 1 ? save.daysInRow + 1 : 1;
        save.lastClaimDay = Today;
        SaveManager.Instance.SetString(PrefsKey, JsonMapper.ToJson(save));

        PlayerData.AddReward(reward.reward);
        if (!string.IsNullOrEmpty(reward.itemId))
        {
            PlayerData.AddItem(reward.itemId, reward.itemQuantity);
        }
        return true;
    }

    private bool CanClaimToday()
    {
        return save.lastClaimDay != Today;
    }
}
