/*
 * Shows a car's name, tier icon and rating, taken either from catalog car data or from an owned
 * player car, and colors the name and rating text by whether the car has a blueprint price. SetCar
 * remembers the data it last showed, while SetPlayerCar and the empty case clear that memory.
 */
using Menu.PlayerInfo;
using UnityEngine;

public class CarInfoDisplay : MonoBehaviour
{
	public TextMesh carNameDisplay;

	public SpriteRenderer tierPic;

	public TextMesh rankDisplay;

	private CarData currentCar;

	public void SetCar(CarData carData)
	{
		// Showing the same data again does nothing, not even a color update.
		if (currentCar != carData)
		{
			carNameDisplay.text = carData.displayName;
			tierPic.sprite = MenuSprites.Instance.GetTierIcon(carData.tier);
			rankDisplay.text = carData.ratingBase.ToString();
			currentCar = carData;
			RefreshTextColor(carData.HasBlueprintPrice());
		}
	}

	public void SetPlayerCar(PlayerCar playerCar)
	{
		if (playerCar != null)
		{
			CarData data = playerCar.Data;
			carNameDisplay.text = data.displayName;
			tierPic.sprite = MenuSprites.Instance.GetTierIcon(data.tier);
			// Shows the player car's current rating, unlike SetCar which shows the base rating, so a
			// later SetCar with this car's data is not skipped.
			rankDisplay.text = playerCar.GetRating().ToString();
			currentCar = null;
			RefreshTextColor(data.HasBlueprintPrice());
		}
		else
		{
			// With no car only the two texts are cleared; the tier sprite keeps whatever it showed
			// before.
			carNameDisplay.text = string.Empty;
			rankDisplay.text = string.Empty;
			currentCar = null;
			RefreshTextColor(false);
		}
	}

	private void RefreshTextColor(bool carIsSpecial)
	{
		SetTextColor(carIsSpecial ? MenuSprites.Instance.specialCarTextColor : MenuSprites.Instance.normalCarTextColor);
	}

	private void SetTextColor(Color color)
	{
		carNameDisplay.color = color;
		rankDisplay.color = color;
	}

	public void SetCurrentPlayerCar()
	{
		SetPlayerCar(CarManager.Instance.CurrentPlayerCar);
	}

	private void PressedAction()
	{
		if (!GameSessionInfo.isViewingPromotion)
		{
			MenuControl.instance.ShowPane(PaneType.Garage);
		}
	}
}
