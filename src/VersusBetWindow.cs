/*
 * Runs a timed haggle over a versus bet between the player and a simulated opponent. Set resets
 * the haggle and gives the first turn to the opponent, and every turn restarts a 15 second
 * countdown whose expiry cancels with a timeout popup. The opponent opens with a random bet. After
 * that it accepts a player bet inside its range, leaves after maxAiBetChanges turns, or counters
 * with the player's bet clamped to a range it may widen. The player adjusts the value, then either
 * races at the value on the table or proposes a new one.
 */
using System;
using UnityEngine;
using MIVEFEN.Localization;

public class VersusBetWindow : MonoBehaviour {
    public enum BetCancelReason {
        Other,
        Timeout,
        OpponentLeft,
        ConnectionLost,
    }

    [SerializeField]
    private VersusPane parent;

    private IntRange betRange;
    /// <summary>
    /// This is the reference that the opponent's raises are added to, while aiBetRange is the
    /// working range whose max changes in ChangeBetByAI.
    /// </summary>
    private IntRange baseAiBetRange;

    private IntRange aiBetRange;
    /// <summary>
    /// lastProposedBetValue is the value on the table, and when betValue matches it, accepting
    /// races instead of proposing.
    /// </summary>
    private int betValue, lastProposedBetValue;
    [SerializeField]
    private TMProFontLabel lastBetDisplay;
    [SerializeField]
    private TMProFontLabel betDisplay;
    [SerializeField]
    private TextMesh betMinDisplay, betMaxDisplay;
    [SerializeField]
    private TextMesh betTimeDisplay;
    [SerializeField]
    private VersusReplayItem item;
    [SerializeField]
    private VersusBetSlider slider;
    [SerializeField]
    private MenuButton cancelButton, acceptBetButton;
    [SerializeField]
    private TextMesh acceptBetButtonLabel;

    private bool isSomeoneBetting;
    private bool isPlayerBetting = true;
    private int betSecondsRemaining;

    [SerializeField]
    private GameObject playerBetGroup;
    [SerializeField]
    private GameObject opponentBetGroup;

    private int secondsPerPlayerAction = 15;
    private int buttonChangeDelta = 10;

    private bool aiMadeFirstBet;

    private int timesAiChangedBet;
    private int maxAiBetChanges;

    /// <summary>
    /// These are the bounds of the random raise. Each raise pushes its min up, so raises never
    /// shrink and they stop once min reaches max.
    /// </summary>
    private IntRange allowedBetChange;

    public void Set(VersusReplay replay, IntRange betRange, IntRange aiBetRange, int buttonDelta, int maxAiBetChanges, IntRange allowedBetChange) {
        item.Set(replay, false);
        this.betRange = betRange;
        this.baseAiBetRange = aiBetRange;
        this.aiBetRange = aiBetRange.Clone();
        betValue = betRange.min;
        lastProposedBetValue = 0;
        slider.Progress = 0;
        buttonChangeDelta = buttonDelta;

        aiMadeFirstBet = false;

        timesAiChangedBet = 0;
        this.maxAiBetChanges = maxAiBetChanges;

        this.allowedBetChange = allowedBetChange.Clone();

        // The opponent opens, so playerBetGroup stays hidden until its first proposal arrives.
        StartOpponentTurn();
    }

    private void StartTimer() {
        betSecondsRemaining = secondsPerPlayerAction;
        isSomeoneBetting = true;
        RefreshTime();

        this.ReinvokeRepeating(TickDown, 1f, 1f);
    }

    #region delegates
    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps a single handler while enabled, so
    /// toggling the window never doubles slider callbacks.
    /// </summary>
    private void OnEnable() {
        slider.ChangedEvent += SliderValueChanged;
    }

    private void OnDisable() {
        slider.ChangedEvent -= SliderValueChanged;
    }
    #endregion

    #region general
    public bool IsActive() {
        return gameObject.activeSelf;
    }

    public void SetActive(bool active) {
        gameObject.SetActive(active);
    }

    private void SliderValueChanged() {
        SliderValueChanged(slider.Progress);
    }

    private void SliderValueChanged(float val) {
        betValue = betRange.LerpInt(val);

        Refresh();
    }
    #endregion

    #region player actions
    private void AcceptBet() {
        parent.BettingFinished(betValue);
        CancelInvoke();
    }

    private void ChangeBet() {
        if (isPlayerBetting) {
            // The player's value becomes the proposal on the table and play passes to the
            // opponent. The call is ignored during the opponent's turn.
            lastProposedBetValue = betValue;
            StartOpponentTurn();
        }
    }

    private void StartOpponentTurn() {
        isPlayerBetting = false;
        Refresh();
        StartTimer();
        // Random.Range with ints excludes its max, so the value passed is a whole number from 1 to
        // 7.
        this.Invoke(ChangeBetByAI, UnityEngine.Random.Range(1, 8));
    }

    public void CancelBetting(BetCancelReason reason) {
        CancelInvoke();

        // Only Timeout and OpponentLeft show a popup, while Other and ConnectionLost cancel
        // silently. Every reason still notifies the parent.
        if (reason == BetCancelReason.Timeout) {
            ShowTimeoutPopup();
        }
        else if (reason == BetCancelReason.OpponentLeft) {
            ShowOpponentLeftPopup();
        }

        parent.BettingCancelled();
    }
    #endregion

    #region ai actions
    private void ChangeBetByAI() {
        if (!isPlayerBetting) {
            // Every opponent turn counts, the opening included. With maxAiBetChanges 3 it opens,
            // counters once, and on its third turn leaves unless the player's bet is by then
            // acceptable.
            timesAiChangedBet++;
            this.CancelInvoke(ChangeBetByAI);

            if (!aiMadeFirstBet) {
                aiMadeFirstBet = true;
                // Int Random.Range excludes aiBetRange.max, so the opening bet runs from min to
                // max minus 1.
                ChangeBetByAI(UnityEngine.Random.Range(aiBetRange.min, aiBetRange.max));
                return;
            }
            else {
                // Acceptance is checked before the change limit, so a bet in range is still taken
                // on the last allowed turn.
                if (aiBetRange.ContainsValue(betValue, true)) {
                    parent.BettingFinished(betValue);
                    CancelInvoke();
                    return;
                }
                else {
                    if (timesAiChangedBet >= maxAiBetChanges) {
                        CancelBetting(BetCancelReason.OpponentLeft);
                        return;
                    }

                    if (allowedBetChange.min != allowedBetChange.max) {
                        // Worked case: with base 100..200, allowed change 10..30 and the player at
                        // 300, a draw of 20 makes allowed 20..30 and the AI max 220, so the
                        // counter becomes 220.
                        if (betValue > aiBetRange.max) {
                            int newMin = UnityEngine.Random.Range(allowedBetChange.min, allowedBetChange.max + 1);
                            allowedBetChange.min = newMin;
                            // The max is rebuilt from the base each time rather than accumulated,
                            // and since newMin never drops, the max never falls.
                            aiBetRange.max = baseAiBetRange.max + newMin;
                        }
                    }

                    ChangeBetByAI(aiBetRange.ClampValue(betValue));
                }
            }
        }
    }

    private void ChangeBetByAI(int val) {
        betValue = val;
        RefreshSlider();

        // The counter becomes the value on the table, so pressing accept right away races at it.
        lastProposedBetValue = betValue;
        isPlayerBetting = true;
        Refresh();
        StartTimer();
    }
    #endregion

    #region timer
    private void TickDown() {
        betSecondsRemaining--;
        RefreshTime();

        // The countdown runs on both sides' turns, and reaching zero cancels with Timeout.
        if (betSecondsRemaining <= 0) {
            TimedOut();
        }
    }

    private void TimedOut() {
        CancelBetting(BetCancelReason.Timeout);
    }

    private void ShowTimeoutPopup() {
        Popup popup = PopupManager.GetCleanPopup();
        popup.Init();
        popup.SetLabel("time_out_vs");
        popup.SetBody("you_ran_out_of_time_vs");
        popup.SetButtons(new PopupButtonParams(PopupButton.Variant.Green, null, true, "popup_ok"));
    }

    private void ShowOpponentLeftPopup() {
        Popup popup = PopupManager.GetCleanPopup();
        popup.Init();
        popup.HideLabel();
        popup.SetBody("ai_didnt_accept");
        popup.SetButtons(new PopupButtonParams(PopupButton.Variant.Green, null, true, "popup_ok"));
    }
    #endregion

    #region raw
    private void IncrementBetAction() {
        betValue += buttonChangeDelta;
        // Steps are clamped to betRange, e.g. 495 plus 10 with a max of 500 gives 500.
        betValue = betRange.ClampValue(betValue);
        RefreshSlider();
    }

    private void DecrementBetAction() {
        betValue -= buttonChangeDelta;
        betValue = betRange.ClampValue(betValue);
        RefreshSlider();
    }

    private void AcceptBetAction() {
        // A value equal to the one on the table means agree and race. Any other value is sent as a
        // counter.
        if (betValue == lastProposedBetValue) {
            AcceptBet();
        }
        else {
            ChangeBet();
        }
    }

    private void CancelBetAction() {
        CancelBetting(BetCancelReason.Other);
    }

    private void RefreshSlider() {
        // This is the inverse of the slider-to-bet mapping, so the slider follows bets set by
        // buttons or by the opponent.
        slider.Progress = betRange.ILerp(betValue);
    }

    public void Refresh() {
        betDisplay.SetLabelText("[vers] " + betValue);
        lastBetDisplay.SetLabelText("[vers] " + lastProposedBetValue);
        betMinDisplay.text = betRange.min.ToString();
        betMaxDisplay.text = betRange.max.ToString();

        // Accept stays hidden while the player can't spend betValue in versus currency.
        bool affordable = PlayerData.CanSpendCurrency(CurrencyType.Versus, betValue);
        acceptBetButton.SetActive(affordable);

        // The label reflects what accepting would do: race at the agreed value or send a new bet.
        acceptBetButtonLabel.text = betValue == lastProposedBetValue ? LocalizationManager.GetText("race_vs") : LocalizationManager.GetText("bet_vs");

        playerBetGroup.SetActive(isPlayerBetting);
        opponentBetGroup.SetActive(!isPlayerBetting);

        RefreshTime();
    }

    private void RefreshTime() {
        betTimeDisplay.text = isSomeoneBetting ? FormatHelper.FormatSeconds(betSecondsRemaining) : "-:--";
    }
    #endregion
}
