/*
 * Shows a versus streak for one tier: step count, progress bar, time until the daily streak ends
 * and a horizontal strip of reward items. RefreshForTier reads the state from VersusManager and
 * rebuilds the strip, enlarging the current reward and shifting the strip into view.
 * AnimateForNext plays the step-up animation and then calls RefreshForTier again. Reward items are
 * spawned on demand and reused, and claims are passed back to the pane.
 */
using DG.Tweening;
using System.Collections.Generic;
using MIVEFEN.Localization;
using UnityEngine;

public class VersusStreakDisplay : MonoBehaviour
{
    [SerializeField]
    private VersusPane control;

    [SerializeField]
    private TextMesh streakTimeDisplay;

    [SerializeField]
    private TextMesh streakDisplay;

    [SerializeField]
    private ProgressBar streakProgressBar;

    [SerializeField]
    private Transform rewardItemsParent;

    [SerializeField]
    private GameObject rewardItemPrefab;

    [SerializeField]
    private List<VersusRewardItem> rewardItems = new List<VersusRewardItem>();

    [SerializeField]
    private float rewardItemWidth = 170;

    private float currentItemScale = 1.4f;

    private float rewardItemStartX;

    private Sequence seq;

    [SerializeField]
    private HorizontalRoller roller;

    private int tier;

    public void Init()
    {
        roller.Init();
        streakProgressBar.Init();
        // Every later strip offset is added to this starting x, so Init must run before any
        // refresh.
        rewardItemStartX = rewardItemsParent.transform.localPosition.x;

        // add pre-created items to the roller
        foreach(VersusRewardItem item in rewardItems)
        {
            item.Setup(this, roller);
        }
    }

    private void CreateRewardItems(int totalItems)
    {
        // Only items past the existing count are spawned, each placed one width further right;
        // surplus items are deactivated rather than destroyed.
        for(int i = rewardItems.Count; i < totalItems; i++)
        {
            VersusRewardItem item = CreationHelper.SpawnLocal<VersusRewardItem>(rewardItemPrefab, rewardItemsParent, Vector3.zero);
            item.transform.SetLocalPositionX(rewardItemWidth * i);
            item.Setup(this, roller);
            rewardItems.Add(item);
        }

        for(int i = 0; i < rewardItems.Count; i++)
        {
            rewardItems[i].SetActive(i < totalItems);
        }
    }

    public void RefreshForTier(int tier)
    {
        this.tier = tier;
        int currentStep = VersusManager.Instance.GetStreakStep(tier);
        int maxStep = VersusManager.Instance.GetStreakMax(tier);

        streakDisplay.text = currentStep + "/" + maxStep;
        // The bar shows the fraction of the streak done; e.g. step 3 of 10 gives 0.3.
        streakProgressBar.Set((float)currentStep / maxStep);
        StartTimeCounter();

        VersusStreakData data = VersusManager.Instance.GetStreakData(tier);
        List<int> claims = VersusManager.Instance.GetRewardsToClaim(tier);
        RefreshRewards(currentStep, data, claims);
        roller.ForceRefreshCurrentPosition();
    }

    private void RefreshRewards(int step, VersusStreakData streakData, List<int> rewardsToClaim)
    {
        StopAnim();
        CreateRewardItems(streakData.rewards.Length);

        int maxItemIndex = streakData.rewards.Length - 1;
        // all items' "received" circle has to be shown, and they should all not show the padlock
        bool allReceived = step >= maxItemIndex + 1;
        // Steps past the end clamp to the last item; e.g. with 5 rewards and step 7, every item
        // shows its circle, none shows a padlock, and item 4 is enlarged.
        int clampedStep = Mathf.Clamp(step, 0, maxItemIndex);

        for(int i = 0; i < streakData.rewards.Length; i++)
        {
            VersusStreakReward reward = streakData.rewards[i];
            VersusRewardItem item = rewardItems[i];

            // For 5 rewards at step 2, items 0 and 1 show circles, items 3 and 4 show padlocks,
            // and item 2 is the current one at 1.4 times scale.
            bool showCircle = i < clampedStep || allReceived;
            bool showPadlock = i > clampedStep;
            bool isCurrentItem = i == clampedStep || (allReceived && (i == maxItemIndex));

            item.Set(i, showCircle, showPadlock, reward);
            item.SetClaimable(rewardsToClaim.Contains(i));
            item.transform.localScale = Vector3.one * ((isCurrentItem) ? currentItemScale : 1);
        }

        rewardItemsParent.SetLocalPositionX(rewardItemStartX + GetRewardPositionOffset(clampedStep, streakData.rewards.Length));
    }

    public void AnimateForNext(int currentStep, int maxStep)
    {
        StopAnim();

        int nextItemIndex = currentStep + 1;
        VersusRewardItem item = rewardItems[currentStep];
        VersusRewardItem nextItem = null;

        if (nextItemIndex <= maxStep)
        {
            nextItem = rewardItems[nextItemIndex];
        }

        item.AnimateShowCheckmark(0.5f);

        if (nextItem)
        {
            // Runs after the 0.5 s checkmark. It shrinks the finished item to normal size, slides
            // the strip one item width left, unlocks and enlarges the next item, then rebuilds
            // from the manager, taking four 0.5 s steps, 2 s in all.
            seq = DOTween.Sequence()
                    .AppendInterval(0.5f)
                    .Append(item.transform.DOScale(1, 0.5f))
                    .Append(rewardItemsParent.transform.DOLocalMoveX(rewardItemsParent.transform.localPosition.x - rewardItemWidth, 0.5f))
                    .AppendCallback(() => nextItem.AnimateHidePadlock(0.5f))
                    .Append(nextItem.transform.DOScale(currentItemScale, 0.5f).SetEase(Ease.OutBack))
                    .AppendCallback(() => RefreshForTier(tier));
        }

        seq.Play();
    }

    private void StopAnim()
    {
        if (seq != null)
        {
            // Kills without completing, so an interrupted sequence skips its remaining steps,
            // including the final refresh callback.
            seq.Kill(false);
            seq = null;
        }
    }

    private float GetRewardPositionOffset(int step, int stepCount)
    {
        float offset = 0;

        // Branches are checked in order, so short lists use the first. With 10 rewards, step 0
        // shifts right by 2 widths and step 1 by 1, steps 2 to 6 get 0, step 7 shifts left by 1
        // and step 9 by 3.
        if (step < 2)
        {
            offset = rewardItemWidth * (2 - step);
        } else if (step > stepCount - 4)
        {
            offset = -rewardItemWidth * (step - (stepCount - 4));
        }

        return offset;
    }

    private void StartTimeCounter()
    {
        RefreshTime();
        // The text is filled at once and then refreshed about every second from the manager's
        // remaining time.
        this.ReinvokeRepeating(RefreshTime, 0.9f, 1);
    }

    private void RefreshTime()
    {
        streakTimeDisplay.text = LocalizationManager.GetText("ends_in_vs") + " "
            + FormatHelper.FormatSeconds(VersusManager.Instance.DailyStreakRemainingSeconds);
    }

    public void ClaimItem(int step)
    {
        control.ClaimReward(step);
    }
}
