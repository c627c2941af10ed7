/*
 * Keeps one saved record per task type for the current day. A record is created the first time its
 * type is read, and all records are wiped when the day number changes; every read through GetState
 * checks the day first. Progress comes from four static events, subscribed in Init and removed in
 * OnDestroyInternal. AddProgress raises TaskCompletedEvent and sets newlyCompleted only on the
 * step that reaches the target. CollectReward marks the task collected and saves before paying
 * out. Everything is stored as JSON under one key.
 */
using System;
using System.Collections.Generic;
using MIVEFEN.LitJson;

/// <summary>
/// The tasks of the day: races, wins, perfect shifts, upgrades and videos count towards them; a
/// finished task's reward is collected in the daily tasks pane. All progress starts over each day.
/// </summary>
public class DailyTasksManager : MonoSingleton<DailyTasksManager>
{
    private const string PrefsKey = "dailytasks";

    /// <summary>
    /// Both events start with an empty delegate, so they can be raised without a null check.
    /// </summary>
    public static event Action<DailyTaskType> TaskCompletedEvent = delegate { };
    public static event Action<DailyTaskType> TaskRewardCollectedEvent = delegate { };

    /// <summary>
    /// progress keeps counting past the target, and IsCompleted compares it with the task's target.
    /// </summary>
    private class TaskState
    {
        public DailyTaskType type;
        public int progress;
        public bool collected;
    }

    private class SaveContainer
    {
        public int day;
        /// <summary>
        /// -1 never equals Today, so HasSeenToday is false until the first MarkSeen.
        /// </summary>
        public int seenDay = -1;
        /// <summary>
        /// A task was finished since the pane was last seen.
        /// </summary>
        public bool newlyCompleted;
        public List<TaskState> tasks = new List<TaskState>();
    }

    private SaveContainer save = new SaveContainer();

    /// <summary>
    /// Whole local days since DateTime.MinValue; the value changes at local midnight, which starts
    /// a new task day.
    /// </summary>
    private static int Today
    {
        get { return (int) (DateTime.Now.Date.Ticks / TimeSpan.TicksPerDay); }
    }

    public DailyTaskData[] Tasks
    {
        get { return GameData.instance.dailyTasks; }
    }

    protected override void Init()
    {
        Load();
        RaceManager.RaceCompletedEvent += RaceCompleted;
        RaceControl.PlayerGearShiftedEvent += PlayerGearShifted;
        CarManager.PlayerCarUpgradePurchasedEvent += UpgradePurchased;
        AdManager.RewardedVideoReceivedRewardEvent += VideoWatched;
    }

    protected override void OnDestroyInternal()
    {
        base.OnDestroyInternal();
        RaceManager.RaceCompletedEvent -= RaceCompleted;
        RaceControl.PlayerGearShiftedEvent -= PlayerGearShifted;
        CarManager.PlayerCarUpgradePurchasedEvent -= UpgradePurchased;
        AdManager.RewardedVideoReceivedRewardEvent -= VideoWatched;
    }

    public void Load()
    {
        save = Helper.LoadJson<SaveContainer>(PrefsKey);
    }

    private void Save()
    {
        SaveManager.Instance.SetString(PrefsKey, JsonMapper.ToJson(save));
    }

    private void StartNewDayIfNeeded()
    {
        // A new save has day 0, so the first access starts today's set.
        if (save.day != Today)
        {
            save.day = Today;
            // Yesterday's completion flag is cleared along with the tasks, so it cannot cause a
            // redirect today; seenDay is left as it is.
            save.newlyCompleted = false;
            save.tasks.Clear();
        }
    }

    private TaskState GetState(DailyTaskType type)
    {
        StartNewDayIfNeeded();
        // A type first asked about today gets a fresh entry with progress 0, which is stored only
        // on the next Save.
        TaskState state = save.tasks.Find(t => t.type == type);
        if (state == null)
        {
            state = new TaskState { type = type };
            save.tasks.Add(state);
        }
        return state;
    }

    private DailyTaskData GetTask(DailyTaskType type)
    {
        // Null for a type that GameData does not list.
        return Array.Find(Tasks, t => t.type == type);
    }

    public bool IsShowingEnabled()
    {
        // Tasks appear only once the whole tutorial is done.
        return Tasks.Length > 0 && TutorialManager.Instance.IsDone();
    }

    public int GetProgress(DailyTaskType type)
    {
        return GetState(type).progress;
    }

    public bool IsCompleted(DailyTaskType type)
    {
        DailyTaskData task = GetTask(type);
        // A type with no task data is never completed.
        return task != null && GetProgress(type) >= task.target;
    }

    public bool IsCollected(DailyTaskType type)
    {
        return GetState(type).collected;
    }

    public bool AnyRewardsToCollect()
    {
        return Array.Exists(Tasks, t => IsCompleted(t.type) && !IsCollected(t.type));
    }

    public bool HasSeenToday()
    {
        return save.seenDay == Today;
    }

    /// <summary>
    /// After a race, the pane is worth showing once a task got finished since it was last seen.
    /// </summary>
    public bool ShouldRedirectToPane()
    {
        // The day is checked first, so yesterday's flag cannot trigger a redirect.
        StartNewDayIfNeeded();
        return IsShowingEnabled() && save.newlyCompleted;
    }

    public void MarkSeen()
    {
        StartNewDayIfNeeded();
        save.seenDay = Today;
        save.newlyCompleted = false;
        Save();
    }

    /// <summary>
    /// Gives a finished task's reward once; false if it is not finished or already collected.
    /// </summary>
    public bool CollectReward(DailyTaskType type)
    {
        if (!IsCompleted(type) || IsCollected(type))
        {
            return false;
        }

        // The task is marked collected and saved before the reward is paid.
        GetState(type).collected = true;
        Save();
        PlayerData.AddReward(GetTask(type).reward);
        TaskRewardCollectedEvent(type);
        return true;
    }

    private void AddProgress(DailyTaskType type, int amount)
    {
        DailyTaskData task = GetTask(type);
        if (task == null)
        {
            // Events for unlisted types leave no entry behind.
            return;
        }

        // Read before adding, so only the step that reaches the target fires. With a target of 3,
        // going from 2 to 3 fires, and going from 3 to 4 does not.
        bool wasCompleted = IsCompleted(type);
        GetState(type).progress += amount;
        if (!wasCompleted && IsCompleted(type))
        {
            save.newlyCompleted = true;
            TaskCompletedEvent(type);
        }
        Save();
    }

    /// <summary>
    /// Every finished race counts as played, and a win also counts towards the win task.
    /// </summary>
    private void RaceCompleted(RaceData raceData, bool won)
    {
        AddProgress(DailyTaskType.PlayRaces, 1);
        if (won)
        {
            AddProgress(DailyTaskType.WinRaces, 1);
        }
    }

    private void PlayerGearShifted(int gear, Car.ShiftType shiftType)
    {
        // Only perfect shifts count; the gear is ignored.
        if (shiftType == Car.ShiftType.Perfect)
        {
            AddProgress(DailyTaskType.PerfectShifts, 1);
        }
    }

    private void UpgradePurchased()
    {
        AddProgress(DailyTaskType.BuyUpgrades, 1);
    }

    private void VideoWatched()
    {
        AddProgress(DailyTaskType.WatchVideos, 1);
    }
}
