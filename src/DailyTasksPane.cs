using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The tasks of the day with their progress and rewards; a finished task's reward is collected
/// here. Showing the pane marks today's tasks as seen.
/// </summary>
public class DailyTasksPane : Pane
{
    public Transform listParent;
    public float itemHeight = 120f;

    private readonly List<DailyTaskItem> items = new List<DailyTaskItem>();

    public override void Init()
    {
        base.Init();
        DailyTaskData[] tasks = DailyTasksManager.Instance.Tasks;
        for (int i = 0; i < tasks.Length; i++)
        {
            DailyTaskItem item = DailyTaskItem.Create(listParent, new Vector3(0f, -i * itemHeight, 0f));
            item.SetPressedAction(TaskPressed);
            items.Add(item);
        }
    }

    protected override void WillShow()
    {
        base.WillShow();
        DailyTasksManager.Instance.MarkSeen();
        Refresh();
    }

    public override void Refresh()
    {
        base.Refresh();
        DailyTasksManager manager = DailyTasksManager.Instance;
        DailyTaskData[] tasks = manager.Tasks;
        for (int i = 0; i < items.Count; i++)
        {
            DailyTaskType type = tasks[i].type;
            items[i].Set(tasks[i], manager.GetProgress(type), manager.IsCompleted(type), manager.IsCollected(type));
        }
    }

    /// <summary>
    /// A row's press collects its reward when the task is done and not yet collected.
    /// </summary>
    private void TaskPressed(string taskId)
    {
        DailyTaskType type = (DailyTaskType) Enum.Parse(typeof(DailyTaskType), taskId);
        if (DailyTasksManager.Instance.CollectReward(type))
        {
            MenuAudio.instance.PlayGratification();
            Refresh();
        }
    }
}
