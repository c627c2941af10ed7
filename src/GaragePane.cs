/*
 * Lets the player browse the owned cars of one tier at a time, show the selected car on the shared
 * showcase and make it the current car. WillShow picks a starting car, derives the tier to show
 * from it, then applies any forced tier and the allowed-tier limit before loading that tier's cars
 * and pointing the index at the starting car. ShowCurrentCar draws the car at currentCarIndex into
 * the showcase, cycler, list or counter, stats and buttons. ChangeCar and TierChanged move the
 * index or tier and redraw. Forced tier, allowed tiers and the current-car overrides are set by
 * callers before showing and dropped in HideFinished.
 */
using System;
using System.Collections.Generic;
using Menu.PlayerInfo;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Menu for browsing and selecting cars
/// </summary>
public class GaragePane : Pane
{
	/// <summary>
	/// The cars of the loaded tier. LoadCars replaces it, and ShowCurrentCar indexes it with
	/// currentCarIndex, so the index must stay within 0..Length-1 whenever the array is non-empty.
	/// </summary>
	private PlayerCar[] playerCars;
	public CompactList tierFilterList;
	public CompactList carList;
	private PlayerCar currentCar;
	private int currentCarIndex;
	public OptionCycler carCycler;
	public StatDisplayGroup statDisplay;
	public GameObject noCars;
	public ToggleMenuButton useButton;
	public TextMesh carCountDisplay;
	public DeliveryButtonGroup deliveryButton;
	/// <summary>
	/// Read by the next WillShow and set back to null there, so it affects only one showing.
	/// </summary>
	private string forcedCar;
	/// <summary>
	/// Takes precedence over the tier of the starting car. It is cleared on hide.
	/// </summary>
	private int? forcedTier;

	//limits the GaragePane to only show cars from the given tiers
	private int[] allowedTiers;
	//lets other panes selecting the current car without saving it in the car manager 
	private Func<PlayerCar> currentCarGetterOverride;
	private Action<PlayerCar> currentCarSetterOverride;

	/// <summary>
	/// The showcase is shared between menus, so this pane switches it on and off under its own
	/// name.
	/// </summary>
	private CarShowcase Showcase
	{
		get { return MenuControl.instance.mainShowcase; }
	}

	/// <summary>
	/// Besides the interface refresh, this is the method Invoke schedules for when a delivery ends.
	/// </summary>
	public override void Refresh()
	{
		ShowCurrentCar();
	}


	public override void Init()
	{
		base.Init();
		// The cycler arrows feed ChangeCar and tier list presses feed TierChanged.
		carCycler.SetChangeAction(ChangeCar);
		tierFilterList.SetItemPressedAction(TierChanged);
	}
	
	protected override void WillShow ()
	{
		base.WillShow();
		
		PlayerCar initialCar = null;
		if (!string.IsNullOrEmpty (forcedCar))
		{
			//new car was unlocked - show the new car
			initialCar = CarManager.Instance.GetPlayerCar (forcedCar);
			forcedCar = null;
		}
		else
		{
			initialCar = GetCurrentPlayerCar();
		}

		// The precedence is: tier 1 when there is no car, then the car's tier, then the forced
		// tier, then the allowed-tier limit. Example: a car of tier 3, a forced tier of 2 and
		// allowed tiers {4, 5} end up showing tier 4.
		int tierToShow = 1;
		if (initialCar != null)
		{
			tierToShow = initialCar.Data.tier;
		}

		if (forcedTier.HasValue)
		{
			tierToShow = forcedTier.Value;
		}

		if(!allowedTiers.IsNullOrEmpty() && !allowedTiers.Contains(tierToShow))
		{
			//switch to allowed tier
			tierToShow = allowedTiers[0];
		}

		LoadCarsForTier (tierToShow);

		// LoadCarsForTier has already reset the index to 0. If the starting car is not in this
		// tier's array, IndexOf returns -1 and the first car is shown instead.
		currentCarIndex = Array.IndexOf(playerCars, initialCar);
		if (currentCarIndex < 0)
		{
			currentCarIndex = 0;
		}

		RefreshTopBar();
		
		// Turned off again in HideFinished with the same pane name.
		Showcase.SetForDealer();
		Showcase.SetActive(name, true);
		ShowCurrentCar();
	}

	/// <summary>
	/// Uses the getter override when one is set, otherwise the car manager. The result may be null.
	/// </summary>
	private PlayerCar GetCurrentPlayerCar()
	{
		if (currentCarGetterOverride != null)
		{
			return currentCarGetterOverride();
		}

		return CarManager.Instance.CurrentPlayerCar;
	}

	/// <summary>
	/// Refreshes after writing so the top bar and the use button reflect the new current car.
	/// </summary>
	private void SetCurrentPlayerCar(PlayerCar playerCar)
	{
		if (currentCarSetterOverride != null)
		{
			currentCarSetterOverride(playerCar);
		}
		else
		{
			CarManager.Instance.CurrentPlayerCar = playerCar;
		}

		RefreshTopBar();
		Refresh();
	}

	/// <summary>
	/// With a getter override, the info bar shows the override's car instead of its default.
	/// </summary>
	private void RefreshTopBar()
	{
		if(currentCarGetterOverride != null)
		{
			InfoBar.instance.SetPlayerCar(currentCarGetterOverride());
		}
		else
		{
			InfoBar.instance.ResetCar();
		}
	}
	
	/// <summary>
	/// Dropping the forced tier, allowed tiers and overrides stops a later showing opened from
	/// elsewhere from inheriting them.
	/// </summary>
	protected override void HideFinished ()
	{
		base.HideFinished();
		Showcase.SetActive(name, false);

		forcedTier = null;
		ClearAllowedTiers();
		ClearCurrentCarOverrides();
	}

	public void ForceCar(string carId)
	{
		forcedCar = carId;
	}

	public void ForceTier(int tier)
	{
		forcedTier = tier;
	}

	/// <summary>
	/// The two overrides are independent. A null getter with a non-null setter reads from the car
	/// manager but writes through the setter.
	/// </summary>
	public void SetCurrentCarOverrides(Func<PlayerCar> getterOverride, Action<PlayerCar> setterOverride)
	{
		currentCarGetterOverride = getterOverride;
		currentCarSetterOverride = setterOverride;
	}

	public void ClearCurrentCarOverrides()
	{
		currentCarSetterOverride = null;
		currentCarGetterOverride = null;
	}

	///<summary> Limit which car classes should be available in the pane</summary>
	public void SetAllowedTiers(params int[] tiers)
	{
		allowedTiers = tiers;
	}

	public void ClearAllowedTiers()
	{
		allowedTiers = null;
	}

	private void ChangeCar(int change)
	{
		currentCarIndex += change;
		currentCarIndex = Helper.ClampRepeat(currentCarIndex, 0, (playerCars.Length - 1));
		ShowCurrentCar();
	}
	
	private void ShowCurrentCar()
	{
		if (playerCars.Length > 0)
		{
			// Cancels any delivery refresh scheduled for the previously shown car. A new one is
			// scheduled below if this car is being delivered.
			this.CancelInvoke(Refresh);
			PlayerCar shownCar = playerCars[currentCarIndex];
			Showcase.ShowCar(shownCar.carId, shownCar.currentColorId, shownCar.GetCurrentDecalId());
			Showcase.SetCurrentCarDecalColorId(shownCar.currentDecalColorId);

			if (shownCar.Data.HasPartGroups())
			{
				Showcase.SetCurrentCarPartGroupId(shownCar.carId, shownCar.GetCurrentPartGroupId());
			}

			// Both cycler flags are true only when there is more than one car to step through.
			if (playerCars.Length > 1)
			{
				carCycler.Set(shownCar.Data.displayName, true, true);
			}
			else
			{
				carCycler.Set(shownCar.Data.displayName, false, false);
			}

			currentCar = playerCars[currentCarIndex];

			// Above 20 cars the list is hidden and a 1-based counter is shown instead, e.g. index
			// 0 of 25 cars shows "1 / 25".
			if (!ShouldShowNumericList())
			{
				carList.SetItemActive(currentCar.carId);
			}
			else
			{
				carCountDisplay.text = (currentCarIndex + 1) + " / " + playerCars.Length;
			}

			statDisplay.SetActive(true);
			statDisplay.SetBoundsForTier(shownCar.Data.tier);
			statDisplay.Set(playerCars[currentCarIndex].GetCurrentStats());
			statDisplay.SetRating(playerCars[currentCarIndex].GetRating());
			statDisplay.SetLabelColor(shownCar.Data.HasBlueprintPrice() ? MenuSprites.Instance.specialCarTextColor : MenuSprites.Instance.normalCarTextColor);

			if(currentCar.IsBeingDelivered)
			{
				//display delivery UI
				useButton.Set(false, false);
				deliveryButton.SetActive(true);
				deliveryButton.SetDelivery(currentCar.Data.deliverySkipCost, currentCar.DeliverySeconds);

				//refresh ui when delivery ends
				this.Invoke(Refresh,(currentCar.DeliverySeconds + 1));
			}
			else
			{
				//show regular use button
				PlayerCar currentPlayerCar = GetCurrentPlayerCar();
				// Cars are compared by carId. The use button's second flag is false when the shown
				// car is already current, and true when there is no current car.
				if(currentPlayerCar != null)
				{
					useButton.Set(true, currentCar.carId != currentPlayerCar.carId);
					deliveryButton.SetActive(false);
				}
				else
				{
					useButton.Set(true, true);
					deliveryButton.SetActive(false);
				}
			}

			Color carTextColor = shownCar.Data.HasBlueprintPrice() ? MenuSprites.Instance.specialCarTextColor : MenuSprites.Instance.normalCarTextColor;
			carCycler.SetLabelColor (carTextColor);
		}
		else
		{
			// Shown for an empty tier: no model and every control disabled.
			Showcase.ClearModel();
			carCycler.Set(string.Empty, false, false);
			statDisplay.SetActive(false);
			useButton.Set(false, false);
			deliveryButton.SetActive(false);
		}
	}

	/// <summary>
	/// Creates list items keyed by carId. It then tints the pictures of cars with a blueprint
	/// price, skipping ids for which the list returns no item.
	/// </summary>
	private void CreateList()
	{
		List<string> itemIds = new List<string>();
		foreach (var playerCar in playerCars)
		{
			itemIds.Add(playerCar.carId);
		}

		carList.Create(itemIds.ToArray());

		//tint the list pictures of special cars
		Color specialCarTextColor = MenuSprites.Instance.specialCarTextColor;
		PlayerCar[] specialPlayerCars = Array.FindAll(playerCars, c => c.Data.HasBlueprintPrice());
		foreach (PlayerCar specialCar in specialPlayerCars)
		{
			CompactListItem item = carList.GetItem(specialCar.carId);
			if(item)
			{
				item.pic.color = specialCarTextColor;
			}
		}
	}

	private void LoadAllCars()
	{
		LoadCars(CarManager.Instance.GetPlayerCars());
	}

	private void LoadCarsForTier (int tier)
	{
		// Tier 0 stands for all cars. The filter item is keyed by the tier's string form, which
		// TierChanged parses back.
		if (tier == 0)
		{
			LoadAllCars();
		}
		else
		{
			LoadCars(CarManager.Instance.GetPlayerCarsByTier(tier, true));
		}
		tierFilterList.SetItemActive(tier.ToString());
	}

	/// <summary>
	/// The list is built only for 2 to 20 cars. The counter is shown only above 20 cars.
	/// </summary>
	private void LoadCars(PlayerCar[] cars)
	{
		playerCars = cars;
		if (playerCars.Length > 0)
		{
			currentCarIndex = 0;
			noCars.SetActive(false);
			if (playerCars.Length > 1 && !ShouldShowNumericList())
			{
				CreateList();
				carList.SetActive(true);
			}
			else
			{
				carList.SetActive(false);
			}
			carCountDisplay.gameObject.SetActive(ShouldShowNumericList());
		}
		else
		{
			noCars.SetActive(true);
			carList.SetActive(false);
			carCountDisplay.gameObject.SetActive(false);

		}
	}

	private void TierChanged (string tierId)
	{
		// int.Parse throws on a non-numeric id. A press on a tier outside allowedTiers is ignored,
		// leaving both the cars and the highlighted filter item unchanged.
		int tier = int.Parse(tierId);
		if(allowedTiers.IsNullOrEmpty() || allowedTiers.Contains(tier))
		{
			LoadCarsForTier(tier);
			ShowCurrentCar();
		}
	}

	//if too many cars in the list, disable the carlist and show numbers instead
	private bool ShouldShowNumericList()
	{
		return playerCars.Length > 20;
	}

	private void UseAction()
	{
		SetCurrentPlayerCar(currentCar);
		Refresh();
	}

	private void SkipDeliveryAction ()
	{
		// Skipping the delivery happens only when paying the premium cost succeeds. Otherwise an
		// insufficient-funds popup opens.
		if(PlayerData.TrySpendingCurrency(CurrencyType.Premium, currentCar.Data.deliverySkipCost))
		{
			DeliverySkipConfirmed();
		}
		else
		{
			PopupManager.CreateInsufficientFundsPopup(CurrencyType.Premium);
		}
	}
	
	private void DeliverySkipConfirmed()
	{
		CarManager.Instance.SkipCarDelivery(currentCar.carId);
		// The redraw cancels the pending delivery refresh and shows the use button again.
		Refresh();

		Analytics.ReportFirebaseEvent("hard_instat_car", "car_id", currentCar.carId);
	}
}
