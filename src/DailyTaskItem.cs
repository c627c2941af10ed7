using MIVEFEN.Localization;
using UnityEngine;

/// <summary>
/// A row of the daily tasks pane: the task, how far it got, its reward and, once done, the button
/// that collects it.
/// </summary>
public class DailyTaskItem : ButtonListItem
{
    private const string PrefabPath = "Prefabs/DailyTaskItem";

    public TextMesh progressDisplay;
    public TMProFontLabel rewardDisplay;
    public GameObject collectButton;
    public GameObject collectedMark;

    public static DailyTaskItem Create(Transform parent, Vector3 localPosition)
    {
        return CreationHelper.SpawnLocal<DailyTaskItem>(PrefabPath, parent, localPosition);
    }

    public void Set(DailyTaskData task, int progress, bool completed, bool collected)
    {
        itemId = task.type.ToString();
        nameDisplay.Refresh("daily_task_" + task.type.ToString().ToLowerInvariant(), task.target.ToString());
        progressDisplay.text = Mathf.Min(progress, task.target) + " / " + task.target;
        rewardDisplay.SetLabelText(CurrencyText.Format(task.reward));
        collectButton.SetActive(completed && !collected);
        collectedMark.SetActive(collected);
    }
}
