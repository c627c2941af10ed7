/*
 * Menu pane for versus races in one tier, where the player uses an owned car of that tier, picks a
 * recorded opponent replay, sets a bet and starts the race. On show it resets to the main view,
 * picks a default car and requests replays. It then either opens a Facebook connect window or runs
 * the login coroutines, which end by requesting replays again. A real replay search needs a valid
 * Facebook session, a successful game server login, a car and internet access; otherwise dummy
 * replays may be requested. Refresh redraws the car, the streak, the replay list and any open
 * sub-window, then schedules itself again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MIVEFEN.Localization;
using UnityEngine;

public class VersusPane : Pane
{
	[SerializeField]
	private GameObject replayGroup;

	[SerializeField]
	private GameObject replaysLoadingGroup;

	[SerializeField]
	private GameObject replayItemPrefab;

	[SerializeField]
	private List<VersusReplayItem> replayItems;

	[SerializeField]
	private HorizontalScrollList replayItemList;

	[SerializeField]
	private GameObject replayListGroup;

	[SerializeField]
	private GameObject noReplayGroup;

	[SerializeField]
	private GameObject noCarOverlay;

	[SerializeField]
	private TMLocalizedLabel noCarLabel;

	[SerializeField]
	private GameObject noNetOverlay;

	/// <summary>
	/// Every replay found at the last refresh; availableReplays is the same list minus disabled
	/// ones, and each item is told whether its replay is in it.
	/// </summary>
	private List<VersusReplay> replays;

	private List<VersusReplay> availableReplays;

	private VersusReplay chosenReplay;

	[SerializeField]
	private GameObject mainGroup;

	[SerializeField]
	private VersusBetWindow betChooseGroup;

	[SerializeField]
	private VersusLeaderboardWindow leaderboardGroup;

	[SerializeField]
	private TextMesh versusPointsDisplay;

	[SerializeField]
	private VersusStreakDisplay streakDisplay;

	[SerializeField]
	private Window loadingWindow;

	[SerializeField]
	private Window fbWindow;

	[SerializeField]
	private TMProLocalizedLabel fbConnectLabel;

	/// <summary>
	/// Set once a bet is confirmed, so that app resume or losing the connection no longer cancel
	/// the bet window.
	/// </summary>
	private bool bettingFinished;

	private bool fbProperlyLoggedIn;

	private bool fbDataUpdating;

	private bool fbDataUpdatedSuccessfully;

	/// <summary>
	/// True only between WillShow and WillHide, so a Refresh that runs after hiding, from a replay
	/// callback or the scheduled repeat, leaves the info bar's car alone.
	/// </summary>
	private bool canUpdateBarCar;

	/// <summary>
	/// Every VersusManager call on this pane is keyed by this tier.
	/// </summary>
	public int tier = 1;

	public override void Init()
	{
		base.Init();
		betChooseGroup.SetActive(false);
		leaderboardGroup.SetActive(false);
		streakDisplay.Init();
		replayItemList.Init();
	}

	/// <summary>
	/// The default car is chosen before replays are requested, because a real search needs a car.
	/// </summary>
	protected override void WillShow()
	{
		base.WillShow();
		canUpdateBarCar = true;
		ShowMain();
		if (!VersusManager.Instance.HasCarForTier(tier))
		{
			SetDefaultCar();
		}
		GetNewReplays(true);
		Refresh();
		if (!SocialMedia.instance.IsFbSessionValid())
		{
			fbWindow.Show();
			string text = LocalizationManager.GetText("connect_vs");
			if (!PlayerData.ReceivedRewardForFacebook)
			{
				// The premium currency icon tag and the Facebook reward amount are added only
				// while that reward is still unclaimed.
				text = text + MenuSprites.Instance.GetCurrencyTextTag(CurrencyType.Premium, 0) + " " + GameData.instance.facebookLoginReward;
			}
			fbConnectLabel.RefreshExplicit(text);
		}
		else
		{
			StartCoroutine(LoginForVersus());
		}
	}

	/// <summary>
	/// force bypasses the "already has replays" check. If that check blocks the search, the else
	/// branch runs and requests dummy replays. If a search is impossible, dummy replays come when
	/// there is no car or when online; with a car but no connection, nothing is requested.
	/// </summary>
	private void GetNewReplays(bool force = false)
	{
		if (CanSearchForReplays() && (!VersusManager.Instance.HasReplays() || force))
		{
			VersusManager.Instance.SearchForReplays(tier, NewReplaysReceived);
		}
		else if (GetPlayerCar() == null || Connectivity.IsInternetConnected())
		{
			VersusManager.Instance.GetDummyReplays(tier, NewReplaysReceived);
		}
	}

	private bool CanSearchForReplays()
	{
		return SocialMedia.instance.IsFbSessionValid() && IsFBDataConditionSatisfied() && GetPlayerCar() != null && Connectivity.IsInternetConnected();
	}

	private void NewReplaysReceived()
	{
		Refresh();
	}

	/// <summary>
	/// The current car is used if it is in this tier, otherwise the first owned car of the tier;
	/// with none, no car is set and the no-car overlay shows.
	/// </summary>
	private void SetDefaultCar()
	{
		PlayerCar currentPlayerCar = CarManager.Instance.CurrentPlayerCar;
		if (currentPlayerCar != null && currentPlayerCar.Data.tier == tier)
		{
			SetPlayerCar(currentPlayerCar);
			return;
		}
		PlayerCar[] playerCarsByTier = CarManager.Instance.GetPlayerCarsByTier(tier, false);
		if (playerCarsByTier.Length > 0)
		{
			SetPlayerCar(playerCarsByTier[0]);
		}
	}

	protected override void WillHide()
	{
		base.WillHide();
		canUpdateBarCar = false;
		Menu.PlayerInfo.InfoBar.instance.ResetCar();
		VersusManager.Instance.ClearReplays();
	}

	public override void WillChangeScene()
	{
		base.WillChangeScene();
		if (VersusManager.Instance.searchingForReplays)
		{
			VersusManager.Instance.StopSearchingForReplays();
		}
		VersusManager.Instance.ClearReplays();
	}

	public override void Refresh()
	{
		base.Refresh();
		RefreshCar();
		RefreshVersusPoints();
		RefreshStreak();
		RefreshReplays();
		if (betChooseGroup.IsActive())
		{
			betChooseGroup.Refresh();
		}
		if (leaderboardGroup.IsActive())
		{
			leaderboardGroup.Refresh();
		}
		// Schedules Refresh again after DailyStreakRemainingSeconds, so the streak display updates
		// when that time is up without any input.
		this.Reinvoke(Refresh, VersusManager.Instance.DailyStreakRemainingSeconds);
	}

	private void RefreshCar()
	{
		if (!canUpdateBarCar)
		{
			return;
		}
		PlayerCar playerCar = GetPlayerCar();
		if (playerCar != null)
		{
			Menu.PlayerInfo.InfoBar.instance.SetPlayerCar(playerCar);
		}
		else
		{
			Menu.PlayerInfo.InfoBar.instance.ResetCar();
		}
	}

	private void RefreshVersusPoints()
	{
	}

	/// <summary>
	/// A pending streak is animated once and then marked as shown, so later refreshes don't play it
	/// again.
	/// </summary>
	private void RefreshStreak()
	{
		streakDisplay.RefreshForTier(tier);
		if (VersusManager.Instance.HasPendingStreak(tier))
		{
			int pendingStreak = VersusManager.Instance.GetPendingStreak(tier);
			VersusStreakData streakData = VersusManager.Instance.GetStreakData(tier);
			streakDisplay.AnimateForNext(pendingStreak, streakData.rewards.Length - 1);
			VersusManager.Instance.MarkPendingStreakAsShown(tier);
		}
	}

	public void ClaimReward(int step)
	{
		VersusStreakData streakData = VersusManager.Instance.GetStreakData(tier);
		VersusStreakReward[] rewards = streakData.rewards;
		VersusStreakReward reward = rewards[Mathf.Clamp(step, 0, rewards.Length)];
		GiveStreakReward(reward);
		VersusManager.Instance.MarkRewardClaimed(tier, step);
		streakDisplay.RefreshForTier(tier);
	}

	/// <summary>
	/// Part and Blueprint both add one of the detailId item; a null reward or an unlisted variant
	/// gives nothing.
	/// </summary>
	private void GiveStreakReward(VersusStreakReward reward)
	{
		if (reward == null)
		{
			return;
		}
		switch (reward.variant)
		{
		case VersusStreakReward.Variant.CurrencySoft:
			PlayerData.AddCurrency(CurrencyType.Cash, reward.quantity);
			break;
		case VersusStreakReward.Variant.CurrencyHard:
			PlayerData.AddCurrency(CurrencyType.Premium, reward.quantity);
			break;
		case VersusStreakReward.Variant.CurrencyVersus:
			PlayerData.AddCurrency(CurrencyType.Versus, reward.quantity);
			break;
		case VersusStreakReward.Variant.Part:
		case VersusStreakReward.Variant.Blueprint:
			PlayerData.AddItem(reward.detailId, 1);
			break;
		case VersusStreakReward.Variant.Lootbox:
			LootboxManager.Instance.AwardLootboxAndPlayAnimation(reward.detailId);
			break;
		}
	}

	/// <summary>
	/// While a search runs, only the loading group shows and the list keeps its previous items.
	/// </summary>
	private void RefreshReplays()
	{
		bool connected = Connectivity.IsInternetConnected();
		noNetOverlay.SetActive(!connected);
		noCarOverlay.SetActive(connected && GetPlayerCar() == null);
		if (noCarOverlay.activeSelf)
		{
			noCarLabel.Refresh(noCarLabel.localizationId, tier.ToString());
		}
		bool searchingForReplays = VersusManager.Instance.searchingForReplays;
		replaysLoadingGroup.SetActive(searchingForReplays);
		replayGroup.SetActive(!searchingForReplays);
		if (searchingForReplays)
		{
			return;
		}
		replaysLoadingGroup.SetActive(false);
		replayGroup.SetActive(true);
		replays = new List<VersusReplay>(VersusManager.Instance.foundReplays);
		availableReplays = new List<VersusReplay>(replays);
		availableReplays.RemoveRange(VersusManager.Instance.disabledReplays);
		RefreshReplayItems();
		// The count includes disabled replays, so a list made only of disabled replays still shows
		// the list instead of the empty group.
		bool hasReplays = replays.Count > 0;
		noReplayGroup.SetActive(!hasReplays);
		replayListGroup.SetActive(hasReplays);
	}

	/// <summary>
	/// The item pool grows but never shrinks. For example, with 3 items and 5 replays, 2 items are
	/// created and the bounds are refit; a later refresh with 2 replays hides items 2 to 4.
	/// </summary>
	private void RefreshReplayItems()
	{
		if (replays.Count > replayItems.Count)
		{
			for (int i = replayItems.Count; i < replays.Count; i++)
			{
				CreateReplayItem();
			}
			replayItemList.FitBoundsToLength();
		}
		for (int j = 0; j < replays.Count; j++)
		{
			VersusReplay replay = replays[j];
			replayItems[j].Set(replay, availableReplays.Contains(replay));
		}
		for (int k = replays.Count; k < replayItems.Count; k++)
		{
			replayItems[k].SetActive(false);
		}
	}

	private VersusReplayItem CreateReplayItem()
	{
		VersusReplayItem versusReplayItem = CreationHelper.Spawn<VersusReplayItem>(replayItemPrefab, Vector3.zero);
		versusReplayItem.Setup(this, replayItemList);
		replayItemList.AddElement(versusReplayItem.transform);
		replayItems.Add(versusReplayItem);
		return versusReplayItem;
	}

	private void ShowMain()
	{
		mainGroup.SetActive(true);
		betChooseGroup.SetActive(false);
		leaderboardGroup.Hide();
	}

	private void ShowLeaderboards()
	{
		mainGroup.SetActive(false);
		betChooseGroup.SetActive(false);
		leaderboardGroup.Show(tier);
	}

	/// <summary>
	/// Without bet data for the tier nothing changes and the main view stays; the AI bet range is
	/// derived from the player's car rating and the replay's rating.
	/// </summary>
	private void ShowBetChoosing()
	{
		bettingFinished = false;
		VersusBetData betData = VersusManager.Instance.GetBetData(tier);
		if (betData != null)
		{
			int rating = VersusManager.Instance.GetCarParams(tier).Rating;
			mainGroup.SetActive(false);
			betChooseGroup.SetActive(true);
			betChooseGroup.Set(chosenReplay, betData.betRange, betData.GetAIBetRange(rating, chosenReplay.replay.rating), betData.buttonDelta, betData.maxBetChangeCount, betData.allowedChange);
			Refresh();
		}
	}

	/// <summary>
	/// The replay is marked used before betting, so it stays used even if the bet is cancelled.
	/// </summary>
	public void ReplayChosen(VersusReplay replay)
	{
		chosenReplay = replay;
		VersusManager.Instance.MarkReplayUsed(chosenReplay);
		ShowBetChoosing();
	}

	public void BettingFinished(int finalBetValue)
	{
		bettingFinished = true;
		VersusRaceData raceData = VersusManager.Instance.GenerateRaceData(tier, chosenReplay, finalBetValue);
		MenuControl.instance.GoRace(raceData, GetPlayerCar().GetParams());
	}

	public void BettingCancelled()
	{
		ShowMain();
		GetNewReplays(true);
		Refresh();
	}

	public void GettingLeaderboardPlayersFailed()
	{
		ShowMain();
		PopupManager.CreateNoNetPopup();
	}

	/// <summary>
	/// The pane can't hide while a sub-window is open; PrepareToHide closes them.
	/// </summary>
	public override bool CanHide()
	{
		return base.CanHide() && !betChooseGroup.IsActive() && !leaderboardGroup.IsActive() && !loadingWindow.IsActive() && !fbWindow.IsActive();
	}

	public override void PrepareToHide()
	{
		base.PrepareToHide();
		if (betChooseGroup.IsActive())
		{
			betChooseGroup.CancelBetting(VersusBetWindow.BetCancelReason.Other);
		}
		if (leaderboardGroup.IsActive())
		{
			ShowMain();
		}
		// Closing the connect window also steps the menu back, as the cancel button does.
		if (fbWindow.IsActive())
		{
			fbWindow.SetActive(false);
			MenuControl.instance.GoBack();
		}
	}

	private void GoToGarage()
	{
		MenuControl.instance.garagePane.SetAllowedTiers(tier);
		// The garage reads and stores this tier's versus car through these two methods.
		MenuControl.instance.garagePane.SetCurrentCarOverrides(GetPlayerCar, SetPlayerCar);
		MenuControl.instance.ShowPane(PaneType.Garage);
	}

	/// <summary>
	/// The versus car is stored per tier by id in VersusManager.
	/// </summary>
	private PlayerCar GetPlayerCar()
	{
		return CarManager.Instance.GetPlayerCar(VersusManager.Instance.GetCarId(tier));
	}

	private void SetPlayerCar(PlayerCar playerCar)
	{
		VersusManager.Instance.SetCarId(tier, playerCar.carId);
	}

	/// <summary>
	/// The loading window covers both steps. The game server login runs only if Facebook login
	/// succeeded, and AllLoginsFinished runs either way, so replays are requested even after a
	/// failure.
	/// </summary>
	private IEnumerator LoginForVersus()
	{
		loadingWindow.SetActive(true);
		if (!SocialMedia.instance.IsFbSessionValid() || !SocialMedia.instance.isFBUserInfoCurrent)
		{
			yield return StartCoroutine(LoginToFacebook());
		}
		else
		{
			fbProperlyLoggedIn = true;
		}
		if (fbProperlyLoggedIn)
		{
			yield return StartCoroutine(LoginToPlayfab());
		}
		loadingWindow.SetActive(false);
		AllLoginsFinished();
	}

	/// <summary>
	/// Polls once per frame until Facebook login and user info refresh are done, starting a refresh
	/// only if none is running; success means the user info is current.
	/// </summary>
	private IEnumerator LoginToFacebook()
	{
		fbWindow.SetActive(false);
		if (!SocialMedia.instance.IsFbSessionValid())
		{
			SocialMedia.LoginToFb();
			while (SocialMedia.instance.isFbLoggingIn)
			{
				yield return null;
			}
		}
		if (SocialMedia.instance.IsFbSessionValid() && !SocialMedia.instance.isFBUserInfoCurrent)
		{
			if (!SocialMedia.instance.isRefreshingFBUserInfo)
			{
				SocialMedia.instance.RefreshFBUserInfo();
			}
			while (SocialMedia.instance.isRefreshingFBUserInfo)
			{
				yield return null;
			}
		}
		fbProperlyLoggedIn = SocialMedia.instance.isFBUserInfoCurrent;
		if (!fbProperlyLoggedIn)
		{
			CreateLoginFailurePopup();
		}
	}

	private IEnumerator LoginToPlayfab()
	{
		// The game server account takes the player's Facebook id and name, which the replay search needs.
		fbDataUpdating = true;
		// fbDataUpdating makes FbDataUpdateFinished record a result only for an update that was
		// started.
		FbDataUpdateFinished(MultiplayerController.LogIn());
		yield return null;
	}

	private bool IsFBDataConditionSatisfied()
	{
		return fbDataUpdatedSuccessfully;
	}

	private void FbDataUpdateFinished(bool success)
	{
		if (fbDataUpdating)
		{
			fbDataUpdating = false;
			fbDataUpdatedSuccessfully = success;
		}
	}

	private void AllLoginsFinished()
	{
		GetNewReplays(true);
		Refresh();
	}

	private void CreateLoginFailurePopup()
	{
		PopupManager.CreateNoNetPopup(delegate
		{
			MenuControl.instance.GoBack();
		});
	}

	private void OnEnable()
	{
		AppStateEventDispatcher.WillResume += AppWillResume;
		Connectivity.networkStateChange += InternetStateChanged;
	}

	private void OnDisable()
	{
		AppStateEventDispatcher.WillResume -= AppWillResume;
		Connectivity.networkStateChange -= InternetStateChanged;
	}

	/// <summary>
	/// Resuming the app during an unconfirmed bet cancels it as a timeout.
	/// </summary>
	private void AppWillResume()
	{
		if (betChooseGroup.IsActive() && !bettingFinished)
		{
			betChooseGroup.CancelBetting(VersusBetWindow.BetCancelReason.Timeout);
		}
	}

	/// <summary>
	/// Going offline cancels an open, unconfirmed bet, otherwise it refreshes to show the overlay;
	/// coming back online forces a new search.
	/// </summary>
	private void InternetStateChanged(bool enabled)
	{
		if (!enabled)
		{
			if (betChooseGroup.IsActive() && !bettingFinished)
			{
				betChooseGroup.CancelBetting(VersusBetWindow.BetCancelReason.ConnectionLost);
			}
			else
			{
				Refresh();
			}
		}
		else
		{
			GetNewReplays(true);
			Refresh();
		}
	}

	private void LoginFBAction()
	{
		StartCoroutine(LoginForVersus());
	}

	/// <summary>
	/// With a car this opens the garage limited to this tier; without one it opens the dealer for
	/// this tier.
	/// </summary>
	private void ChooseCarAction()
	{
		if (GetPlayerCar() != null)
		{
			GoToGarage();
		}
		else
		{
			MenuControl.instance.dealerPane.SetForSpecificTier(tier);
			MenuControl.instance.ShowPane(PaneType.CarShop, false);
		}
	}

	private void ShowLeaderboardsAction()
	{
		ShowLeaderboards();
	}

	private void VersusPointsAddAction()
	{
		VersusManager.Instance.ChangeVersusPoints(tier, 10);
		RefreshVersusPoints();
	}

	private void VersusPointsMinusAction()
	{
		VersusManager.Instance.ChangeVersusPoints(tier, -10);
		RefreshVersusPoints();
	}

	private void CancelFBLoginAction()
	{
		MenuControl.instance.GoBack();
	}

	private void RefreshReplayListAction()
	{
		GetNewReplays(true);
		Refresh();
	}

	private void DealerAction()
	{
		MenuControl.instance.dealerPane.SetForSpecificTier(tier);
		MenuControl.instance.ShowPane(PaneType.CarShop, false);
	}

	private void UpgradesAction()
	{
		// Opens the upgrades pane locked to this tier's versus car.
		MenuControl.instance.upgradePane.SetForcedCar(GetPlayerCar().carId);
		MenuControl.instance.ShowPane(PaneType.Upgrades);
	}

	private void MechanicAction()
	{
		MenuControl.instance.mechanicPane.SetMode(MechanicPane.Mode.Race);
		MenuControl.instance.ShowPane(PaneType.Mechanic);
	}
}
