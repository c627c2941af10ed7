/*
 * Picks one way out when a car fails a race's entry check, testing in order: a limited race's
 * required car, then the car's tier against the allowed tiers, then a restriction race's rating
 * cap. The first two cases build a popup through Offer, whose orange button runs the chosen fix:
 * either switching car and racing, or opening the dealer. The third case opens quick upgrades
 * directly. If no case matches, nothing is shown.
 */
using System;
using Menu.PlayerInfo;

/// <summary>
/// Tells the player why the car can't enter a race and offers the way out: the car the race
/// needs, the best owned car of an allowed tier, the dealer, or the quick upgrades window that
/// tunes the car down to the race's rating cap.
/// </summary>
public class RaceRequirementResolver
{
    public void ResolveRequirements(RaceData raceData, CarParams carParams, CarData carData)
    {
        LimitedRaceData limitedRace = raceData as LimitedRaceData;
        RestrictionRaceData restrictionRace = raceData as RestrictionRaceData;

        // A limited race is decided by its required car alone, so its tiers and rating cap are
        // never checked here.
        if (limitedRace != null)
        {
            CarData requiredCar = CarManager.Instance.GetCar(limitedRace.requiredCarId);
            if (CarManager.Instance.IsCarOwned(requiredCar.id))
                Offer("popup_race_needs_car", () => SwitchCarAndRace(requiredCar.id, raceData), requiredCar.displayName);
            else
                Offer("popup_race_buy_car", () => ShowDealer(requiredCar.tier), requiredCar.displayName);
        }
        else if (!raceData.IsTierAllowed(carData.tier.ToString()))
        {
            string bestCarId = CarManager.Instance.GetBestPlayerCarForTiers(Helper.ParseStringToIntArray(raceData.allowedTiers, ';'));
            // A null id means the player owns no car of any allowed tier, so the dealer opens at
            // the highest allowed tier.
            if (bestCarId != null)
                Offer("popup_race_switch_car", () => SwitchCarAndRace(bestCarId, raceData), CarManager.Instance.GetCar(bestCarId).displayName);
            else
                Offer("popup_race_buy_car_tier", () => ShowDealer(raceData.GetHighestAllowedCarTier()), raceData.GetHighestAllowedCarTier().ToString());
        }
        else if (restrictionRace != null && carParams.Rating > restrictionRace.maxRating)
        {
            MenuControl.instance.ShowQuickUpgrades(restrictionRace.maxRating, raceData.targetTime, raceData.Tier);
        }
    }

    private void Offer(string bodyId, Action fix, string bodyParam)
    {
        CharacterPopup popup = PopupManager.GetCleanCharPopup();
        popup.Init();
        popup.SetPic("agent");
        popup.SetBody(bodyId, bodyParam);
        // The grey button carries no action, so only the orange one applies the fix.
        popup.SetButtons(
            new PopupButtonParams(PopupButton.Variant.Grey, null, true, "popup_no"),
            new PopupButtonParams(PopupButton.Variant.Orange, fix, true, "popup_ok"));
    }

    private void SwitchCarAndRace(string carId, RaceData raceData)
    {
        // The current car is switched before GoRace, so the race is entered with the new car.
        CarManager.Instance.CurrentPlayerCarId = carId;
        InfoBar.instance.ResetCar();
        MenuControl.instance.GoRace(raceData);
    }

    private void ShowDealer(int tier)
    {
        MenuControl.instance.dealerPane.SetForSpecificTier(tier);
        MenuControl.instance.ShowPane(PaneType.CarShop);
    }
}
