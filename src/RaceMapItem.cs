using DG.Tweening;
using MIVEFEN.Localization;
using UnityEngine;

/// <summary>
/// The map item of one race group: its picture and name on the tier, a mark once the group is
/// done, and a larger size while it is the chosen race. A tap hands it to the map pane.
/// </summary>
public class RaceMapItem : MapItem
{
    private const string PrefabPath = "Prefabs/RaceMapItem";
    private const float SelectedScale = 1.15f;

    public SpriteRenderer pic;
    public TMLocalizedLabel nameDisplay;
    public GameObject completedMark;

    private MapPane control;
    private Vector3 initialScale;
    private Tweener selectTween;

    public static RaceMapItem Create(MapPane control, Type type, Transform parent)
    {
        RaceMapItem item = CreationHelper.SpawnLocal<RaceMapItem>(PrefabPath, parent, Vector3.zero);
        item.control = control;
        item.type = type;
        item.name = type.ToString();
        return item;
    }

    public void Place(string nameId, Vector2 position, float scale)
    {
        transform.localPosition = new Vector3(position.x, position.y, transform.localPosition.z);
        initialScale = Vector3.one * scale;
        transform.localScale = initialScale;
        nameDisplay.Refresh(nameId);
    }

    /// <summary>
    /// The picture is set on every refresh, since some groups change it with their progress.
    /// </summary>
    public void SetState(bool unlocked, bool canRace, string picId)
    {
        SetActive(unlocked);
        completedMark.SetActive(!canRace);
        pic.sprite = MenuSprites.Instance.GetMapSprite(picId);
    }

    public void ToggleAnim(bool on)
    {
        if (selectTween != null)
        {
            selectTween.Kill();
        }
        selectTween = transform.DOScale(on ? initialScale * SelectedScale : initialScale, 0.25f).SetEase(Ease.OutBack);
    }

    private void PressedAction()
    {
        control.PlayerSelectedRace(this);
    }

    private void OnDestroy()
    {
        if (selectTween != null)
        {
            selectTween.Kill();
        }
    }
}
