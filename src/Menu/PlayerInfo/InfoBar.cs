/*
 * Top menu bar that holds the car, funds, level and fuel displays, a back button and a shop-offer
 * marker. While enabled, player data changes update the displays with animation, and time lootbox
 * changes update the marker. Init refreshes everything without animation, resets the car to the
 * current player car, and only then sets the static instance that panes use to reach the bar.
 */
using UnityEngine;

namespace Menu.PlayerInfo
{
	public class InfoBar : NamespacedMonoBehaviour
	{
		public static InfoBar instance;

		public CarInfoDisplay carDisplay;

		public FundsDisplay fundsDisplay;

		public LevelDisplay levelDisplay;

		public FuelDisplay fuelDisplay;

		public GameObject backButton;

		[SerializeField]
		private InfoBarSpacer spacer;

		[SerializeField]
		private GameObject xmasChain;

		[SerializeField]
		private GameObject shopOfferIndicator;

		private bool shopOfferIndicatorSuppressed;

		private void OnEnable()
		{
			// Each subscription is removed in OnDisable, so a hidden bar gets no updates and is
			// not left registered.
			PlayerData.ChangedEvent += Refresh;
			LootboxManager.TimeLootboxStatusChangedEvent += RefreshShopOfferIndicator;
		}

		private void OnDisable()
		{
			PlayerData.ChangedEvent -= Refresh;
			LootboxManager.TimeLootboxStatusChangedEvent -= RefreshShopOfferIndicator;
		}

		/// <summary>
		/// Unlike RefreshImmediate this leaves the car display alone, so a car set by a pane
		/// survives data changes.
		/// </summary>
		private void Refresh()
		{
			fundsDisplay.Refresh();
			levelDisplay.SetLevel((int)PlayerData.Level, PlayerData.LevelProgress);
			if (PlayerData.UnlimitedFuel)
			{
				fuelDisplay.SetUnlimited();
			}
			else
			{
				fuelDisplay.SetFuel((int)PlayerData.Fuel, PlayerData.MaxFuel);
			}
			RefreshShopOfferIndicator();
		}

		private void RefreshImmediate()
		{
			carDisplay.SetCurrentPlayerCar();
			fundsDisplay.RefreshImmediate();
			levelDisplay.SetLevelImmediate((int)PlayerData.Level, PlayerData.LevelProgress);
			if (PlayerData.UnlimitedFuel)
			{
				fuelDisplay.SetUnlimited();
			}
			else
			{
				fuelDisplay.SetFuel((int)PlayerData.Fuel, PlayerData.MaxFuel);
			}
			RefreshShopOfferIndicator();
		}

		public void Init()
		{
			if (spacer != null)
			{
				spacer.Refresh();
			}
			RefreshImmediate();
			// instance stays null until Init has run.
			instance = this;
		}

		public void Toggle(bool enable)
		{
			Toggle(enable, true);
		}

		public void Toggle(bool enable, bool animated)
		{
			if (enable)
			{
				base.gameObject.SetActive(true);
			}
			else
			{
				base.gameObject.SetActive(false);
			}
		}

		public void ToggleBackButton(bool enable)
		{
			backButton.SetActive(enable);
		}

		public void SetBackButtonActionName(string name)
		{
			backButton.GetComponent<MenuButton>().actionName = name;
		}

		public void SetCar(CarData car)
		{
			carDisplay.SetCar(car);
		}

		public void SetPlayerCar(PlayerCar car)
		{
			carDisplay.SetPlayerCar(car);
		}

		public void ResetCar()
		{
			carDisplay.SetCurrentPlayerCar();
		}

		private void BackAction()
		{
			MenuControl.instance.GoBack();
		}

		private void ShopAction()
		{
			MenuControl.instance.ShowShop();
		}

		public void SetXmas(bool xmasEnabled)
		{
			xmasChain.SetActive(xmasEnabled);
		}

		public void RefreshShopOfferIndicator()
		{
			if (shopOfferIndicator != null)
			{
				LootboxManager lootboxManager = LootboxManager.Instance;
				// The marker needs all three: not suppressed, lootboxes enabled, and a time
				// lootbox ready to claim.
				shopOfferIndicator.SetActive(!shopOfferIndicatorSuppressed && lootboxManager.AreLootboxesEnabled() && lootboxManager.AnyTimeLootboxClaimable());
			}
		}

		public void SetShopOfferIndicatorSuppressed(bool suppressed)
		{
			shopOfferIndicatorSuppressed = suppressed;
			RefreshShopOfferIndicator();
		}
	}
}
