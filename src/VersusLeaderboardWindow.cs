/*
 * Shows a tier's leaderboard for a chosen timeframe. Show lays out the timeframe tabs and forces a
 * current-week request. RequestPlayers clears the list, starts a five second wait and asks
 * VersusManager for the matching board, and PlayersReceived takes a reply only while it is still
 * waiting for the same timeframe and tier. Refresh keeps a pool of row items, fills and stacks
 * them with a gap after the top places, and switches the loading and tab underlay groups. A
 * timeout or failure is reported to the parent pane.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VersusLeaderboardWindow : Window {
    public enum Timeframe {
        None,
        Global,
        CurrentWeek,
        LastWeek,
    }

    [Serializable]
    public class TimeframeButton {
        public Timeframe timeframe;
        public Transform tf;
        public Transform bg;
        public BoxCollider collider;
    }

    [SerializeField]
    private VersusPane parent;
    [SerializeField]
    private GameObject leaderboardItemPrefab;
    [SerializeField]
    private Transform leaderboardItemParent;
    private List<VersusLeaderboardItem> leaderboardItems = new List<VersusLeaderboardItem>();
    [SerializeField]
    private Sprite[] firstPlaceSprites;
    [SerializeField]
    private TimeframeButton[] timeframeButtons;
    [SerializeField]
    private GameObject globalTimeframeUnderlay, currentTimeframeUnderlay, lastTimeframeUnderlay;

    [SerializeField]
    private GameObject loadingGroup, loadedGroup;

    private List<VersusLeaderboardPlayer> players = new List<VersusLeaderboardPlayer>();

    private Timeframe currentTimeframe;

    private int tier = 1;

    private float camSize = 384.0f;

    /// <summary>
    /// This flag runs from the start of WaitForPlayers until a reply is accepted, the wait times
    /// out, or waiting is stopped, and it gates which replies count.
    /// </summary>
    private bool isWaitingForPlayers;

    public void Show(int tier) {
        this.tier = tier;

        PlaceTimeframeButtons();

        Show();
        // The request is forced, so reopening always reloads the current week even if it was
        // already selected with data.
        SetTimeframe(Timeframe.CurrentWeek, true);

        Refresh();
    }

    private void PlaceTimeframeButtons() {
        bool enableLast = VersusManager.Instance.previousWeekLeaderboardEnabled;

        List<TimeframeButton> buttons = new List<TimeframeButton>(timeframeButtons);

        TimeframeButton lastWeekButton = buttons.Find((TimeframeButton b) => { return b.timeframe == Timeframe.LastWeek; });
        // When the previous-week board is off, its tab is hidden and left out of the layout, so
        // the remaining tabs share the full width.
        lastWeekButton.tf.gameObject.SetActive(enableLast);
        if(!enableLast) {
            buttons.Remove(lastWeekButton);
        }

        float visibleWidth = camSize * Device.UIRange * 2;
        float buttonW = visibleWidth / buttons.Count;
        float halfW = buttonW / 2;
        // Tabs split the width evenly, centred from the left edge. With camSize 384, UIRange 1 and
        // three tabs, each is 256 wide with centres at -256, 0 and 256.
        float pos = halfW - camSize * Device.UIRange;

        for (int i = 0; i < buttons.Count; i++) {
            TimeframeButton button = buttons[i];

            button.tf.SetLocalPositionX(pos);
            // The background and collider widths match the tab width, so the tap area covers the
            // whole tab.
            button.bg.SetScaleX(buttonW);

            Vector3 size = button.collider.size;
            size.x = buttonW;
            button.collider.size = size;

            pos += buttonW;
        }
    }

    private VersusLeaderboardItem CreateLeaderboardItem() {
        VersusLeaderboardItem item = CreationHelper.SpawnLocal<VersusLeaderboardItem>(leaderboardItemPrefab, leaderboardItemParent, Vector3.zero);
        leaderboardItems.Add(item);
        return item;
    }

    public void Refresh() {
        RefreshLeaderboardItems();
        PlaceLeaderboardItems();

        globalTimeframeUnderlay.SetActive(currentTimeframe == Timeframe.Global);
        currentTimeframeUnderlay.SetActive(currentTimeframe == Timeframe.CurrentWeek);
        lastTimeframeUnderlay.SetActive(currentTimeframe == Timeframe.LastWeek);

        loadingGroup.SetActive(isWaitingForPlayers);
        loadedGroup.SetActive(!isWaitingForPlayers);
    }

    private void RefreshLeaderboardItems() {
        // Grows the pool until it holds more items than there are players, e.g. an empty pool and
        // 10 players creates 11. The pool never shrinks, and surplus items are hidden below.
        for (int i = leaderboardItems.Count; i <= players.Count; i++) {
            CreateLeaderboardItem();
        }

        for (int i = 0; i < leaderboardItems.Count; i++) {
            VersusLeaderboardItem item = leaderboardItems[i];

            if (players.Count > i) {
                item.SetActive(true);

                VersusLeaderboardPlayer player = players[i];
                item.Set(player, GetSpriteForPlace(player.pos));
            }
            else {
                item.SetActive(false);
            }
        }
    }

    private Sprite GetSpriteForPlace(int place) {
        // Sprites are indexed by zero-based pos, so only the first firstPlaceSprites.Length places
        // get an underlay.
        if (place >= 0 && place < firstPlaceSprites.Length) {
            return firstPlaceSprites[place];
        }
        else {
            return null;
        }
    }

    private void PlaceLeaderboardItems() {
        int displayPlayersTopCount = 3;
        VersusLeaderboardData tierData = VersusManager.Instance.GetLeaderboardData(tier);
        if (tierData != null) {
            displayPlayersTopCount = tierData.displayPlayersTopCount;
        }

        float pos = 0.0f;
        for (int i = 0; i < leaderboardItems.Count; i++) {
            VersusLeaderboardItem item = leaderboardItems[i];
            item.transform.SetLocalPositionY(pos);
            pos -= item.height;

            // Adds an extra half-row gap after the top places: height 50 and a top of 3 puts rows
            // at 0, -50, -100, then -175.
            if (i == displayPlayersTopCount - 1) {
                pos -= item.height / 2;
            }
        }
    }

    private void DebugRefresh() {
        RequestPlayers();
        Refresh();
    }

    private void RequestPlayers() {
        // Emptying the list means Refresh shows no stale rows, and SetTimeframe will request
        // again.
        players.Clear();
        // A wait still running from an earlier request is stopped before the new one starts.
        if (isWaitingForPlayers) {
            StopWaitingForPlayers();
        }

        this.StartCoroutine(WaitForPlayers);

        // Timeframe and tier are captured so PlayersReceived can tell a reply to an older request
        // from one to the current request.
        Timeframe requestedTimeFrame = currentTimeframe;
        int requestedTier = tier;
        switch (requestedTimeFrame) {
            case Timeframe.None:
            case Timeframe.Global:
                VersusManager.Instance.GetGlobalLeaderboardPlayers(tier, (bool success, List<VersusLeaderboardPlayer> p) =>
                PlayersReceived(requestedTimeFrame, requestedTier, success, p));
                break;
            case Timeframe.CurrentWeek:
                VersusManager.Instance.GetResettableLeaderboardPlayers(tier, true, (bool success, List<VersusLeaderboardPlayer> p) =>
                PlayersReceived(requestedTimeFrame, requestedTier, success, p));
                break;
            case Timeframe.LastWeek:
                VersusManager.Instance.GetResettableLeaderboardPlayers(tier, false, (bool success, List<VersusLeaderboardPlayer> p) =>
                PlayersReceived(requestedTimeFrame, requestedTier, success, p));
                break;
        }
    }

    private IEnumerator WaitForPlayers() {
        isWaitingForPlayers = true;
        // The timeout counts frame time, so the loop ends on the first frame after five seconds
        // have elapsed.
        float timeout = 5.0f;
        while (isWaitingForPlayers && timeout >= 0) {
            timeout -= Time.deltaTime;
            yield return null;
        }

        // A negative timeout means no reply came in time. Stopping through the flag leaves it
        // non-negative and reports nothing.
        if (timeout < 0) {
            WaitingForPlayersTimedOut();
        }

        isWaitingForPlayers = false;
    }

    private void WaitingForPlayersTimedOut() {
        StopWaitingForPlayers();
        parent.GettingLeaderboardPlayersFailed();
    }

    private void StopWaitingForPlayers() {
        this.StopCoroutine(WaitForPlayers);
        isWaitingForPlayers = false;
    }

    private void PlayersReceived(Timeframe timeframe, int requestedTier, bool success, List<VersusLeaderboardPlayer> players) {
        if (!success) {
            // Failures after a timeout, or for a timeframe or tier no longer selected, are dropped too.
            if (isWaitingForPlayers && timeframe == currentTimeframe && requestedTier == tier) {
                StopWaitingForPlayers();
                parent.GettingLeaderboardPlayersFailed();
            }
        }
        else {
            // Successes use the same filter as failures, so a reply arriving after a timeout, a
            // Hide or a newer request can't overwrite the current board.
            if (isWaitingForPlayers && timeframe == currentTimeframe && requestedTier == tier) {
                StopWaitingForPlayers();
                this.players = players;
                Refresh();
            }
        }
    }

    private void SetTimeframe(Timeframe timeframe, bool forceRequest = false) {
        // Tapping the selected tab again does nothing once rows are loaded, while an empty list or
        // forceRequest still reloads.
        if (timeframe != currentTimeframe || players.Count == 0 || forceRequest) {
            currentTimeframe = timeframe;

            RequestPlayers();
            Refresh();
        }
    }

    #region delegates
    public override void Hide() {
        base.Hide();

        // Stopping the wait on hide means no timeout is reported for a closed window, and later
        // replies are dropped.
        if (isWaitingForPlayers) {
            StopWaitingForPlayers();
        }
    }
    #endregion

    #region raw
    private void TimeframeGlobalAction() {
        SetTimeframe(Timeframe.Global);
    }

    private void TimeframeCurrentAction() {
        SetTimeframe(Timeframe.CurrentWeek);
    }

    private void TimeframeLastAction() {
        SetTimeframe(Timeframe.LastWeek);
    }
    #endregion
}
