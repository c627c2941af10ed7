/*
 * Runs the game's shop promotions as one persistent singleton: a discounted cash car per tier that
 * is re-rolled after midnight, a ranked list of premium cars for a special promotion, a starter
 * pack picked by rules in the shop data, one-time offers started by blueprint deliveries or losing
 * streaks, and a single special lootbox offer. Instance creates the object lazily, and Init hooks
 * the store, race and car events, then loads saved state. Event handlers and public Mark methods
 * change state and call Save. Save writes a separator-joined string and a JSON string under two
 * preference keys. On pause or quit a starter pack reminder is scheduled.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MIVEFEN.Localization;
using UnityEngine;

public class PromotionManager : MonoBehaviour {

	/// <summary>
	/// Written under the "version" key of the main save string.
	/// </summary>
	const int SaveVersion = 1;
	/// <summary>
	/// Key for the '|'-separated dictionary of normal, special, boss, fuel and starter pack state;
	/// one-time and lootbox offers go as JSON under OtherPrefsKey.
	/// </summary>
	const string PrefsKey = "Promos";
	const string OtherPrefsKey = "Promos2";

	/// <summary>
	/// '.' joins ids within a list and the starter pack fields, ';' joins the five tier blocks, and
	/// '|' joins dictionary entries, so saved ids must not contain these characters or they will
	/// not load back the same.
	/// </summary>
	const char SaveSeparator1 = '.';
	const char SaveSeparator2 = ';';
	const char SaveSeparator3 = '|';

	/// <summary>
	/// Shape serialized by LitJson in GetOtherSaveString and LoadOther; the field names become JSON
	/// keys, so renaming one leaves that part of existing saves unread.
	/// </summary>
	private class SaveContainer {
		public List<string> usedOneTimeOfferIds;
		public List<OneTimeOfferStatus> activeOneTimeOffers;
		public SpecialLootboxOfferStatus activeSpecialLootboxOffer;
	}

	static PromotionManager instance;

	// key value of the tier, value is a list of used car ids for the normal promotion, usually a single car
	Dictionary<int, List<string>> usedNormalPromotions = new Dictionary<int, List<string>>();

	// car ids of the special promo cars (up to any tier!) shown for the special promotion period
	List<string> specialPromotions = new List<string>();
	public int winsAtLastSpecialPromotion;
	public List<string> debugPreview = new List<string>();

	/// <summary>
	/// Set whenever normal promotions are re-rolled; SecondsUntilDayEnd counts down to the midnight
	/// after this moment.
	/// </summary>
	DateTime normalPromotionStartDate;

	/// <summary>
	/// Tier whose boss car still has to be shown; null when nothing is pending.
	/// </summary>
	int? pendingBossCarTier;

	// starter pack related
	public int starterPackPromptCounter = -1;
	/// <summary>
	/// A null or empty id means no starter pack is active (see HasStarterPackActive).
	/// </summary>
	public string currentStarterPackId;
	/// <summary>
	/// A different pack chosen while one is already active; it replaces currentStarterPackId only
	/// when MarkNewStarterPackShown is called.
	/// </summary>
	public string newStarterPackId;
	public DateTime currentStarterPackEnd;
	/// <summary>
	/// Makes FirstBossRaced arm the starter pack prompt only once per save.
	/// </summary>
	bool firstBossRaced;

	/// <summary>
	/// Holds every offer id ever started, and StartOneTimeOffer refuses ids listed here, so each
	/// offer starts at most once.
	/// </summary>
	List<string> usedOneTimeOfferIds = new List<string>();
	/// <summary>
	/// Started offers; a null endTime means the offer is waiting for its activation conditions.
	/// </summary>
	List<OneTimeOfferStatus> activeOneTimeOffers = new List<OneTimeOfferStatus>();

	/// <summary>
	/// Only one lootbox offer is held at a time; the Try methods do nothing while it is active.
	/// </summary>
	SpecialLootboxOfferStatus activeSpecialLootboxOffer;

	public static PromotionManager Instance {
		get {
			if(instance == null) {
				Create();
			}
			return instance;
		}
	}

	static GameData Data {
		get {
			return GameData.instance;
		}
	}

	public bool IsViewingSpecialPromo {
		get;
		set;
	}

	/// <summary>
	/// Example: a start at 14:30 on day D gives D+1 14:30 minus 14:30, which is midnight ending day
	/// D; the result turns negative once that midnight has passed.
	/// </summary>
	int SecondsUntilDayEnd {
		get {
			// next day
			DateTime target = normalPromotionStartDate.AddDays(1);
			// minus the time of day the promotion started
			DateTime dayEnd = target.Subtract(normalPromotionStartDate.TimeOfDay);

			// minus current time
			return (int)(dayEnd - DateTime.Now).TotalSeconds;
		}
	}

	public bool NotifiedAboutNormalPromotions {
		get;
		set;
	}

	public bool FreeFuelRefillUsed {
		get;
		private set;
	}

	/// <summary>
	/// The setter turns a duration into an absolute end time counted from now; the getter is
	/// negative after expiry.
	/// </summary>
	public int SecondsUntilCurrentPackEnd {
		get {
			return (int)(currentStarterPackEnd - DateTime.Now).TotalSeconds;
		}
		set {
			currentStarterPackEnd = DateTime.Now.AddSeconds(value);	
		}
	}

	public bool IsPackBetterOfferActive {
		get;
		set;
	}

	/// <summary>
	/// Init has to run after spawning, because it subscribes to events and loads the saved state.
	/// </summary>
	public static void Create() {
		instance = CreationHelper.SpawnScriptInstance<PromotionManager>(PersistentAnchor.Get());
		instance.Init();
	}

	void Init() {
		StoreManager.ItemPurchasedEvent += SomePurchaseCompleted;
		RaceManager.RaceCompletedEvent += RaceCompleted;
		CarManager.CarBoughtEvent += CarBought;
		CarManager.CarDeliveredEvent += CarDelivered;

		// Keys 1 to 5 must exist before Load, because Load, ChooseNormalPromotions and
		// GetNormalPromoCar index this dictionary by tier.
		for(int i = 1; i <= 5; i++) {
			usedNormalPromotions.Add(i, new List<string>());
		}

		Load();
	}

	/// <summary>
	/// Restarts the day window, re-rolls every tier and saves; when this runs inside Load, the save
	/// is deferred.
	/// </summary>
	void ChooseNormalPromotions() {
		normalPromotionStartDate = DateTime.Now;
		for(int i = 1; i <= 5; i++) {
			ChooseNormalPromotions(i);
		}
		DebugRefresh();
		Save();
	}

	/// <summary>
	/// The per-tier list doubles as history: its last entry is the current promo car, and earlier
	/// entries are excluded from the next roll. Example: cars A, B, C with used [A, B] always picks
	/// C; with used [A, B, C] the list is cleared and any of the three may come up. A tier with no
	/// cash-priced cars ends with an empty list, so GetNormalPromoCar returns null for it.
	/// </summary>
	void ChooseNormalPromotions(int tier) {
		List<CarData> cars = new List<CarData>(CarManager.Instance.GetCars(car => car.tier == tier && car.price.HasCashPrice()));
		if(cars.Count == 0) {
			// if you keep players for years...
			usedNormalPromotions[tier].Clear();
			return;
		}
		List<string> filteredList = cars.GetMappedList(car => car.id);
		List<string> allItems = new List<string>(filteredList);
		List<string> used = usedNormalPromotions[tier];

		foreach(var item in used) {
			filteredList.Remove(item);
		}

		// if no items left, reset the used list
		if(filteredList.Count == 0) {
			filteredList = allItems;
			usedNormalPromotions[tier].Clear();
		}

		string selectedItem = filteredList[UnityEngine.Random.Range(0, filteredList.Count)];

		usedNormalPromotions[tier].Add(selectedItem);
	}

	/// <summary>
	/// Walks down from one tier above the unlocked tier, capped at 5, and returns the first promo
	/// car whose tier differs from the unlocked one. Example: unlocked tier 2 checks tier 3 first;
	/// if that has no car, tier 2 is skipped even though it has one, and tier 1 is returned.
	/// Returns null if nothing qualifies.
	/// </summary>
	public string GetBestNormalPromoCar() {
		int unlockedTier = RaceManager.Instance.UnlockedTier;
		string bestPromoCarId = null;
		bool found = false;
		int maxPromoTier = Mathf.Min(unlockedTier + 1, 5);
		for(int i = maxPromoTier; i >= 1 && found == false; i--) {
			bestPromoCarId = GetNormalPromoCar(i);
			if(!string.IsNullOrEmpty(bestPromoCarId)) {
				if(unlockedTier != i) {
					found = true;
				}
			}
		}
		if(found) {
			return bestPromoCarId;
		}
		return null;
	}

	/// <summary>
	/// The last entry is the current pick; a tier outside 1 to 5 throws KeyNotFoundException.
	/// </summary>
	public string GetNormalPromoCar(int tier) {
		List<string> items = usedNormalPromotions[tier];
		return items.Count > 0 ? items[items.Count - 1] : null;
	}

	/// <summary>
	/// The discount grows with how many tiers the player is above the car. Example: player tier 3
	/// and car tier 1 give diff 2, so 0.33. A negative diff or one above 4 falls back to 0.15, and
	/// any player tier above 5 gives 0.75.
	/// </summary>
	public float GetNormalPromoDiscount(int carTier, int playerTier) {
		if(playerTier > 5) {
			return 0.75f;
		}
		int diff = playerTier - carTier;
		switch(diff) {
			case 0:
				return 0.15f;
			case 1:
				return 0.25f;
			case 2:
				return 0.33f;
			case 3:
				return 0.5f;
			case 4:
				return 0.75f;
		}
		return 0.15f;
	}

	/// <summary>
	/// Drops the car only when it is the one currently shown, so ignoring a queued car keeps it in
	/// the list.
	/// </summary>
	public void SpecialCarIgnored(CarData car) {
		if(GetCurrentSpecialPromoCar() == car.id) {
			RemoveSpecialPromotionCar(car.id);
		}
	}

	public bool HasAnySpecialPromotion() {
		return GetCurrentSpecialPromoCar() != null;
	}

	void ChooseSpecialPromotions() {
		// Candidates are premium-only cars the player cannot afford yet with the current premium
		// balance.
		List<CarData> cars = new List<CarData>(CarManager.Instance.GetCars(car => car.price.HasOnlyCurrency(CurrencyType.Premium) && car.price.PremiumCurrency > PlayerData.PremiumCurrency));

		// sort the list: cars of players max tier first, then the rest of cars in ascending match, but randomize cars from the same tier
		cars.Sort((c1, c2) => CompareCarsForSpecialPromos(c1, c2, RaceManager.Instance.ClampedUnlockedTier));

		specialPromotions = cars.GetMappedList(car => car.id);
		Save();
	}

	/// <summary>
	/// Restarts the seven-win cooldown checked in IsEligibleForSpecialPromo and sets the flag that
	/// CarBought uses to grant the cash bonus.
	/// </summary>
	public void ShownSpecialPromoCar() {
		winsAtLastSpecialPromotion = GameSessionInfo.winCount;
		IsViewingSpecialPromo = true;
	}

	/// <summary>
	/// At tier 5 the head of the sorted list is used; below that, the first car at or above the
	/// player's tier. Null when the list is empty or no car qualifies.
	/// </summary>
	public string GetCurrentSpecialPromoCar() {
		int playerTier = RaceManager.Instance.ClampedUnlockedTier;
		if(specialPromotions.Count > 0) {
			if(playerTier == 5) {
				return specialPromotions[0];
			} else {
				return specialPromotions.Find(carId => CarManager.Instance.GetCar(carId).tier >= playerTier);
			}
		}
		return null;
	}

	public float GetCurrentSpecialPromoDiscount() {
		return 0.25f;
	}

	/// <summary>
	/// Cash bonus for buying the special car, scaled by tier; a tier outside 1 to 5 gets 1000000.
	/// </summary>
	public int GetCurrentSpecialPromoBonus() {
		switch(RaceManager.Instance.ClampedUnlockedTier) {
			case 1:
				return 37500;
			case 2:
				return 75000;
			case 3:
				return 150000;
			case 4:
				return 225000;
			case 5:
				return 450000;
		}
		return 1000000;
	}

	void RefreshSpecialPromotions() {
		ChooseSpecialPromotions();
	}

	/// <summary>
	/// Removing the last car rebuilds the list at once, so HasAnySpecialPromotion can turn true
	/// again.
	/// </summary>
	void RemoveSpecialPromotionCar(string id) {
		specialPromotions.Remove(id);
		if(specialPromotions.Count == 0) {
			RefreshSpecialPromotions();
		}
		Save();
	}

	public bool IsEligibleForSpecialPromo() {
		// Example: shown at 10 wins, so the player becomes eligible at 17 wins, if online and a
		// car is available.
		return GameSessionInfo.winCount >= winsAtLastSpecialPromotion + 7 && Device.IsConnected() && HasAnySpecialPromotion();
	}

    /// <summary>
    /// Orders cars of the player's top tier first and all other tiers ascending. Two cars of the
    /// same tier get a coin flip, which shuffles each tier. Example with top tier 3: tiers 1, 3, 4
    /// sort as 3, 1, 4.
    /// </summary>
    static int CompareCarsForSpecialPromos(CarData x, CarData y, int maxPlayerTier) {
        if(x == null || y == null) {
            return 0;
        }
        int result = x.tier.CompareTo(y.tier);
        if(result != 0) {
            if(x.tier.CompareTo(maxPlayerTier) == 0) {
                return -1;
            }
            if(y.tier.CompareTo(maxPlayerTier) == 0) {
                return 1;
            }
            return result;
        } else {
            return UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1;
        }
    }

    /// <summary>
    /// Buying the current normal promo car re-rolls that tier. Buying the shown special car pays
    /// the bonus only if it was viewed through ShownSpecialPromoCar; a queued special car is just
    /// removed. The starter pack is then re-checked, since ownership feeds its rules.
    /// </summary>
    void CarBought(CarData car) {
		if(GetNormalPromoCar(car.tier) == car.id) {
			ChooseNormalPromotions(car.tier);
		}
		if(GetCurrentSpecialPromoCar() == car.id) {
			if(IsViewingSpecialPromo) {
				PlayerData.AddCurrency(CurrencyType.Cash, GetCurrentSpecialPromoBonus(), true);
			}
			RemoveSpecialPromotionCar(car.id);
		} else if(specialPromotions.Contains(car.id)) {
			RemoveSpecialPromotionCar(car.id);
		}

		RefreshPack();
		DebugRefresh();
	}

	/// <summary>
	/// Blueprint-priced cars can start a blueprint offer; every delivered car can start a lootbox
	/// offer for its tier.
	/// </summary>
	void CarDelivered(CarData car) {
		if (car.HasBlueprintPrice())
		{
			TryStartNewBlueprintOneTimeOffer(car.id);
		}

		TryStartNewCarSpecialLootboxOffer(car.id, car.tier);
	}

	public void MarkFreeFuelUsed() {
		FreeFuelRefillUsed = true;
		Save();
	}

	/// <summary>
	/// Any purchase can change StoreManager.totalPurchasedCost, which the starter pack rules read.
	/// </summary>
	void SomePurchaseCompleted(string id, int arg) {
		RefreshPack();
	}

	public void FirstBossRaced() {
		if (!firstBossRaced)
		{
			MarkStarterPackPending(2);
			firstBossRaced = true;
			Save();
		}
	}

	/// <summary>
	/// The race result is not used; only the current lose streak and car tier decide which offers
	/// start.
	/// </summary>
	void RaceCompleted(RaceData raceData, bool won) {
		int currentCarTier = CarManager.Instance.CurrentPlayerCarTier;
		TryStartNewStreakOneTimeOffers(currentCarTier);
	}

	/// <summary>
	/// The boss car is checked for the tier just beaten. The active pack is replaced with a fresh
	/// timer, and the prompt counter is set to 2 after GetNewStarterPack, which resets it to -1;
	/// swapping these steps would leave no prompt.
	/// </summary>
	public void MarkTierUnlocked(int tier) {
		MarkBossCarPending(tier - 1);

		if (HasStarterPackActive())
		{
			GetNewStarterPack(true, true);
		}

		MarkStarterPackPending(2);
		RefreshSpecialPromotions();

		TryStartNewTierSpecialLootboxOffer(tier);
		
		Save();
	}

	/// <summary>
	/// Nothing is marked when the shop data has no boss car for that tier.
	/// </summary>
	void MarkBossCarPending(int beatenTier) {
		if(IsBossCarAvailableForTier(beatenTier)) {
			pendingBossCarTier = beatenTier;
		}
	}

	bool IsBossCarAvailableForTier(int tier) {
		return Data.shopData.GetBossCar(tier) != null;
	}

	public void MarkBossCarShown() {
		pendingBossCarTier = null;
		Save();
	}

	public int? PendingBossCarTier {
		get {
			return pendingBossCarTier;
		}
	}

	/// <summary>
	/// True when either a starter pack or at least one activated one-time offer is running.
	/// </summary>
	public bool IsAnyPackOfferActive ()
	{
		return (HasStarterPackActive() || GetActivatedOneTimeOffers().Count > 0);
	}

	#region starter pack
	/// <summary>
	/// The counter counts down prompt screens and stops at 0; -1 (no prompt) is left alone.
	/// RefreshPack only re-picks packs while it is -1.
	/// </summary>
	public void DecrementStarterPackCounter() {
		if(starterPackPromptCounter > 0) {
			starterPackPromptCounter--;
			Save();
		}
	}

	void MarkStarterPackPending(int screenCount = 2) {
		starterPackPromptCounter = screenCount;
	}

	public void ResetStarterPackCounter() {
		starterPackPromptCounter = -1;
		Save();
	}

	/// <summary>
	/// The duration is stored as an end time, so the countdown keeps running while the app is
	/// closed.
	/// </summary>
	public void MarkStarterPackStarted(string id, int secondsToGo) {
		currentStarterPackId = id;
		SecondsUntilCurrentPackEnd = secondsToGo;
		Save();
	}

	public bool HasStarterPackActive() {
		return !string.IsNullOrEmpty(currentStarterPackId);
	}

	public StarterPackData GetStarterPackData(string id) {
		return Data.shopData.GetStarterPack(id);
	}

	public bool HasNewStarterPackPending() {
		return !string.IsNullOrEmpty(newStarterPackId);
	}

	/// <summary>
	/// Re-picks only for a player who already has a pack and has no prompt pending.
	/// </summary>
	public void RefreshPack() {
		if(HasStarterPackActive() && starterPackPromptCounter == -1) {
			GetNewStarterPack();
		}
	}

	/// <summary>
	/// Resets the prompt counter to -1. With no valid pack, a fixed fallback id is picked by the
	/// unlimited fuel flag. When no pack is active, or bypassNew is set, the pick starts at once
	/// with its full time and drops any pending new pack. Otherwise a different pick is only
	/// recorded as newStarterPackId, and its time restarts the current timer when refreshTime is
	/// set.
	/// </summary>
	public void GetNewStarterPack(bool refreshTime = false, bool bypassNew = false) {
		ShopData shopData = Data.shopData;

		List<StarterPackData> validStarterPacks = GetValidStarterPacks(shopData.starterPacks);
		ResetStarterPackCounter();

		StarterPackData starterPackToUse = null;
		if (validStarterPacks.Count == 0) {
			if (PlayerData.UnlimitedFuel == false) {
				starterPackToUse = Array.Find(shopData.starterPacks, sp => sp.id == "starterpack_39");
			}
			else {
				starterPackToUse = Array.Find(shopData.starterPacks, sp => sp.id == "starterpack_40");
			}
		} else if (validStarterPacks.Count > 1) {
			starterPackToUse = validStarterPacks[0];
		} else {
			starterPackToUse = validStarterPacks[0];
		}

		if (string.IsNullOrEmpty(currentStarterPackId) || bypassNew) {
			// refreshes without checking or discounting any time that was left
			// or you have no offer yet
			MarkStarterPackStarted(starterPackToUse.id, starterPackToUse.time);
			newStarterPackId = null;
			Save();
		} else {
			bool hasNewPack = currentStarterPackId != starterPackToUse.id;

			// we have a new starter pack!
			if (hasNewPack) {
				if(refreshTime) {
					SecondsUntilCurrentPackEnd = starterPackToUse.time;
				}
				newStarterPackId = starterPackToUse.id;
				Save();
			}
		}
	}

	/// <summary>
	/// With nothing pending this sets the current pack to null, which ends the active pack.
	/// </summary>
	public void MarkNewStarterPackShown() {
		currentStarterPackId = newStarterPackId;
		newStarterPackId = null;
		Save();
	}

	public void ClearStarterPack() {
		currentStarterPackId = null;
		newStarterPackId = null;
		SecondsUntilCurrentPackEnd = 0;
		Save();
	}

	/// <summary>
	/// Keeps the highest rating among cars of the player's top owned tier; ties keep the first car
	/// found, and null is returned when that tier has no cars.
	/// </summary>
	PlayerCar GetBestPlayerCar() {
		int highestPlayerCarTier = CarManager.Instance.GetHighestPlayerCarTier();
		PlayerCar[] playerCars = CarManager.Instance.GetPlayerCarsByTier(highestPlayerCarTier);
		int bestRating = 0;
		PlayerCar bestCar = null;
		foreach (PlayerCar item in playerCars) {
			int rating = item.GetRating();

			if (rating > bestRating || bestCar == null) {
				bestCar = item;
				bestRating = rating;
			}
		}

		return bestCar;
	}

	/// <summary>
	/// A pack is valid only if all five checks hold. The tier must equal the clamped unlocked tier,
	/// or be at or above it when the ownership flag at index tier-1 of bossCarsOwned is set and the
	/// car check passes, so pack tiers must lie in 1 to 5.
	/// </summary>
	List<StarterPackData> GetValidStarterPacks(StarterPackData[] allStarterPacks) {
		List<StarterPackData> validPacks = new List<StarterPackData>();

		CarManager carManager = CarManager.Instance;
		bool[] bossCarsOwned = new bool[] {
			carManager.IsCarOwned("71"),
			carManager.IsCarOwned("72"),
			carManager.IsCarOwned("73"),
			carManager.IsCarOwned("74"),
			carManager.IsCarOwned("75")
		};

		int tier = RaceManager.Instance.ClampedUnlockedTier;

		PlayerCar playerCar = GetBestPlayerCar();
		int rareOrEpicSubPartCount = playerCar.GetSubPartsCountForRarities(SubPartRarity.Rare, SubPartRarity.Epic);

		for(int i = 0; i < allStarterPacks.Length; i++) {
			StarterPackData starterPack = allStarterPacks[i];
			bool tierIsOk = starterPack.tier == tier;
			// needsCashSpent true requires lifetime spend of at least the amount; false requires
			// less than it.
			bool spentCashIsOk = starterPack.needsCashSpent ? StoreManager.totalPurchasedCost >= starterPack.needsCashSpentMoreThanAmount : StoreManager.totalPurchasedCost < starterPack.needsCashSpentMoreThanAmount;
			
			// '>' binds tighter than '==', so this asks whether needsCarFromCurrentTier equals
			// "owns any car of the pack's tier". When both are true, the pack's own car must also
			// be unowned.
			bool ownCarIsOk = starterPack.needsCarFromCurrentTier == CarManager.Instance.GetPlayerCarCountForTier(starterPack.tier) > 0;
			if (ownCarIsOk == true && starterPack.needsCarFromCurrentTier == true) {
				ownCarIsOk = !carManager.IsCarOwned(starterPack.carId);
			}

			bool unlimitedFuelIsOk = starterPack.playerHasEndlessEnergy == PlayerData.UnlimitedFuel;

			if (ownCarIsOk && starterPack.tier >= tier && bossCarsOwned[starterPack.tier - 1]) {
				tierIsOk = true;
			}

			// Example with limit 2: two rare or epic parts give true, which passes only packs with
			// needsSubPartsInstalled set; three parts give false, which passes only packs without
			// it.
			bool subPartsCountIsOk = starterPack.needsSubPartsInstalled == (rareOrEpicSubPartCount <= starterPack.subPartsLimit);

			if(tierIsOk && spentCashIsOk && ownCarIsOk && unlimitedFuelIsOk && subPartsCountIsOk) {
				validPacks.Add(starterPack);
			}
		}
		return validPacks;
	}
	#endregion

	/// <summary>
	/// Looks up the blueprint for the car, then the offer whose conditionValue equals that
	/// blueprint's id.
	/// </summary>
	void TryStartNewBlueprintOneTimeOffer(string carId) {
		var blueprintData = CarManager.Instance.GetBlueprintData(b => b.carId == carId);
		
		if (blueprintData == null) {
			return;
		}

		OneTimeOfferData offerData = Data.shopData.oneTimeOffers.Find(o => o.conditionValue == blueprintData.id);

		if (offerData != null) {
			StartOneTimeOffer(offerData, carId);
		}
	}

	void TryStartNewStreakOneTimeOffers(int tier) {
		// Every lose-streak offer for this tier that has not been used and whose threshold the
		// current losing run meets is started.
		OneTimeOfferData[] offersData = Data.shopData.oneTimeOffers.FindAll(o => o.conditionType == OneTimeOfferData.Condition.LoseStreak && o.tier == tier && usedOneTimeOfferIds.Contains(o.id) == false && o.conditionValue <= GameSessionInfo.gamesLostInRow);

		foreach(var offerData in offersData) {
			StartOneTimeOffer(offerData);
		}
	}

	// DEBUG
	public void DebugStartOneTimeOffer(string offerId, int secondsUntilEnd = -1) {
		// An offer that is not active is removed from the used list, so it can start again. It is
		// then activated at once, and a non-negative secondsUntilEnd overrides its timer.
		OneTimeOfferStatus offerStatus = activeOneTimeOffers.Find(o => o.id == offerId);
		if(offerStatus == null) {
			usedOneTimeOfferIds.Remove(offerId);
		}
		StartOneTimeOffer(offerId);
		MarkOfferActivated(offerId);
		if(secondsUntilEnd >= 0) {
			OneTimeOfferStatus startedStatus = activeOneTimeOffers.Find(o => o.id == offerId);
			startedStatus.endTime = DateTime.Now.AddSeconds(secondsUntilEnd);
		}
	}

	void StartOneTimeOffer(string offerId) {
		StartOneTimeOffer(Data.shopData.oneTimeOffers.Find(o => o.id == offerId));
	}

	/// <summary>
	/// A null or already used offer is ignored. The id is recorded as used before the status is
	/// created, and the status keeps the session and game counters for CanActivateOneTimeOffer.
	/// </summary>
	void StartOneTimeOffer(OneTimeOfferData oneTimeOfferData, string extraData = null) {
		if (oneTimeOfferData == null)
		{
			return;
		}

		if (usedOneTimeOfferIds.Contains(oneTimeOfferData.id))
		{
			return;
		}

		usedOneTimeOfferIds.Add(oneTimeOfferData.id);
		
		OneTimeOfferStatus status = new OneTimeOfferStatus();
		status.id = oneTimeOfferData.id;
		status.sessionInitiated = GameSessionInfo.sessionNumber;
		status.gameplayInitiated = GameSessionInfo.totalGameCount;

		activeOneTimeOffers.Add(status);

		Save();
	}

	/// <summary>
	/// Needs an unactivated status whose data still exists, plus three thresholds. The streak is
	/// the win run if there is one, else the loss run. Games are counted from initiation within the
	/// same session, but in a later session the whole totalGameCount counts. Example: started in
	/// session 4 at game 10, now game 13 in session 4 gives 3 games, enough for reqGameplays 3.
	/// </summary>
	bool CanActivateOneTimeOffer(OneTimeOfferStatus offerStatus) {
		if (offerStatus.WasActivated())
		{
			return false;
		}

		OneTimeOfferData offerData = GameData.instance.shopData.oneTimeOffers.Find(o => o.id == offerStatus.id);
		if (offerData == null) {
			return false;
		}

		int gamesPlayedInRow = GameSessionInfo.gamesWonInRow > 0 ? GameSessionInfo.gamesWonInRow : GameSessionInfo.gamesLostInRow;

		bool canActivateSessions = offerData.sessionsUntilShow <= (GameSessionInfo.sessionNumber - offerStatus.sessionInitiated);
		
		int gamesPlayedSinceInitiated;
		if(offerStatus.sessionInitiated == GameSessionInfo.sessionNumber)
		{
			gamesPlayedSinceInitiated = GameSessionInfo.totalGameCount - offerStatus.gameplayInitiated;
		} 
		else
		{
			gamesPlayedSinceInitiated = GameSessionInfo.totalGameCount;
		}

		bool canActivateGameplays = offerData.reqGameplays <= gamesPlayedSinceInitiated;

		bool canActivateStreak = offerData.reqStreak <= gamesPlayedInRow;

		return canActivateSessions && canActivateGameplays && canActivateStreak;
	}

	public bool HasAnyOneTimeOfferToActivate() {
		return activeOneTimeOffers.TrueForAny(CanActivateOneTimeOffer);
	}

	public OneTimeOfferData GetOneTimeOfferData(string id) {
		return Data.shopData.oneTimeOffers.Find(o => o.id == id);
	}

	public List<OneTimeOfferStatus> GetActivatedOneTimeOffers() {
		return activeOneTimeOffers.FindAll(o => o.WasActivated());
	}

	/// <summary>
	/// Returns the first ready offer in start order, or null.
	/// </summary>
	public string GetOneTimeOfferToActivate() {
		OneTimeOfferStatus offerStatus = activeOneTimeOffers.Find(CanActivateOneTimeOffer);
		return offerStatus != null ? offerStatus.id : null;
	}

	/// <summary>
	/// Gives an offer with a timeHours of zero or less an end time of now; it still counts as
	/// activated, because endTime is no longer null. An unknown id changes nothing.
	/// </summary>
	public void MarkOfferActivated(string id) {
		OneTimeOfferData offerData = Data.shopData.oneTimeOffers.Find(o => o.id == id);
		OneTimeOfferStatus status = activeOneTimeOffers.Find(o => o.id == id);

		if (offerData != null && status != null) {
			if (offerData.timeHours > 0) {
				status.endTime = DateTime.Now.AddHours(offerData.timeHours);
			}
			else {
				status.endTime = DateTime.Now;
			}

			Save();
		}
	}

	/// <summary>
	/// The id stays in usedOneTimeOfferIds, so a finished offer never starts again.
	/// </summary>
	public void MarkOfferFinished(string id) {
		OneTimeOfferStatus status = activeOneTimeOffers.Find(o => o.id == id);

		if (status != null) {
			activeOneTimeOffers.Remove(status);
			Save();
		}
    }

	/// <summary>
	/// Drops null entries and offers that no longer exist in the shop data, so later lookups by id
	/// find data.
	/// </summary>
	void PruneInvalidPacksOneTimeOffers() {
		List<OneTimeOfferStatus> invalidStatuses = activeOneTimeOffers.FindAll(o => o == null || GetOneTimeOfferData(o.id) == null);

		if(invalidStatuses.Count > 0) {
			activeOneTimeOffers.RemoveRange(invalidStatuses);
		}
	}

	void TryStartNewTierSpecialLootboxOffer(int tier) {
		if (IsSpecialLootboxOfferActive()) {
			return;
		}

		SpecialLootboxOfferData offerData = Data.shopData.specialLootboxOffers.Find(o => o.conditionType == SpecialLootboxOfferData.Condition.UnlockedTier && o.conditionValue == tier);

		if (offerData != null) {
			StartSpecialLootboxOffer(offerData);
		}
	}

	void TryStartNewCarSpecialLootboxOffer(string carId, int carTier) {
		if (IsSpecialLootboxOfferActive()) {
			return;
		}

		// Matches the offer's conditionValue against the car tier.
		SpecialLootboxOfferData offerData = Data.shopData.specialLootboxOffers.Find(o => o.conditionType == SpecialLootboxOfferData.Condition.CarBought && o.conditionValue == carTier);

		if (offerData != null) {
			StartSpecialLootboxOffer(offerData);
		}
	}

	/// <summary>
	/// Replaces any current lootbox offer; the end time is fixed from durationHours at start.
	/// </summary>
	void StartSpecialLootboxOffer(SpecialLootboxOfferData offer) {
		SpecialLootboxOfferStatus offerStatus = new SpecialLootboxOfferStatus();
		offerStatus.id = offer.id;
		offerStatus.endTime = DateTime.Now.AddHours(offer.durationHours);

		activeSpecialLootboxOffer = offerStatus;
		Save();
	}

	/// <summary>
	/// Checks only for a non-empty id; an expired end time still counts as active until
	/// PruneEndedSpecialLootboxOffer or MarkSpecialLootboxOfferFinished clears it.
	/// </summary>
	public bool IsSpecialLootboxOfferActive() {
		return activeSpecialLootboxOffer != null && activeSpecialLootboxOffer.IsValid();
	}

	public SpecialLootboxOfferStatus GetActiveSpecialLootboxOffer() {
		return activeSpecialLootboxOffer;
	}
			
	public void MarkSpecialLootboxOfferFinished()
	{
		if (IsSpecialLootboxOfferActive())
		{
			activeSpecialLootboxOffer = null;
			Save();
		}
	}

	/// <summary>
	/// Clears the offer once its end time has passed; LoadOther calls this after reading the saved
	/// offer.
	/// </summary>
	public void PruneEndedSpecialLootboxOffer()
	{
		if (IsSpecialLootboxOfferActive() && activeSpecialLootboxOffer.GetSecondsUntilEnd() < 0)
		{
			MarkSpecialLootboxOfferFinished();
		}
	}

	[Serializable]
	public class OneTimeOfferStatus {
		public string id;

		public int sessionInitiated;
		public int gameplayInitiated;

		public DateTime? endTime;
    
		/// <summary>
		/// An offer is activated once an end time has been assigned, even one already in the past.
		/// </summary>
		public bool WasActivated() {
			return endTime != null;
		}

		/// <summary>
		/// Returns 0 while the offer is not activated yet.
		/// </summary>
		public int GetSecondsUntilEnd() {
			if (endTime != null) {
				return DateTimeUtils.GetSecondsBetweenDates(DateTime.Now, endTime.Value);
			}
			else {
				return 0;
			}
		}
	}

	[Serializable]
	public class SpecialLootboxOfferStatus {
		public string id;
		public DateTime endTime;

		public bool IsValid() {
			return string.IsNullOrEmpty(id) == false;
		}

		public SpecialLootboxOfferData GetData() {
			GameData gameData = GameData.instance;
			return gameData.shopData.specialLootboxOffers.Find(o => o.id == id);
		}

		public int GetSecondsUntilEnd() {
			return DateTimeUtils.GetSecondsBetweenDates(DateTime.Now, endTime);
		}
	}

	/// <summary>
	/// Example: tier 1 [A, B], tier 2 empty and tiers 3 to 5 [C], [D], [E] give "A.B;;C;D;E". Load
	/// maps block i to tier i+1, so the tier order of the blocks matters.
	/// </summary>
	string GetMainSaveString() {
		StringBuilder sb = new StringBuilder();
		foreach(KeyValuePair<int, List<string>> promo in usedNormalPromotions) {
			if(promo.Value.Count > 0) {
				foreach(var car in promo.Value) {
					sb.Append(car).Append(SaveSeparator1);
				}
				sb.RemoveLast();
			}
			sb.Append(SaveSeparator2);
		}
		sb.RemoveLast();
		return sb.ToString();
	}

	/// <summary>
	/// After the day has ended "0" is written, which makes the next Load re-roll.
	/// </summary>
	string GetDateSaveString() {
		if(SecondsUntilDayEnd > 0) {
			return normalPromotionStartDate.Ticks.ToString();
		}
		return "0";
	}

	string GetSpecialSaveString() {
		StringBuilder sb = new StringBuilder();
		foreach(string item in specialPromotions) {
			sb.Append(item).Append(SaveSeparator1);
		}
		sb.RemoveLast();
		return sb.ToString();
	}

	/// <summary>
	/// Fields in order: prompt counter, current id, new id, end ticks (or "0" without a pack), and
	/// the first-boss bit; Load reads them back by these indices.
	/// </summary>
	string GetStarterPackSaveString() {
		return starterPackPromptCounter + "" + SaveSeparator1 + currentStarterPackId + SaveSeparator1 + newStarterPackId + SaveSeparator1 + (string.IsNullOrEmpty(currentStarterPackId) ? "0" : currentStarterPackEnd.Ticks.ToString()) + SaveSeparator1 + firstBossRaced.ToBitString();
	}

	/// <summary>
	/// An inactive lootbox offer is left out of the JSON.
	/// </summary>
	string GetOtherSaveString() {
		SaveContainer saveContainer = new SaveContainer();

		saveContainer.usedOneTimeOfferIds = usedOneTimeOfferIds;
		saveContainer.activeOneTimeOffers = activeOneTimeOffers;

		if (IsSpecialLootboxOfferActive()) {
			saveContainer.activeSpecialLootboxOffer = activeSpecialLootboxOffer;
		}

		return MIVEFEN.LitJson.JsonMapper.ToJson(saveContainer);
	}

	/// <summary>
	/// While Load runs, Save calls are only noted here and flushed once afterwards, so half-loaded
	/// state is never written.
	/// </summary>
	bool isSavingSuppressed;
	bool anySaveRequestsWhileSuppressed;


	public void Save() {
		if (isSavingSuppressed) {
			anySaveRequestsWhileSuppressed = true;
			return;
		}

		var values = new Dictionary<string, string>() {
			{ "version", SaveVersion + "" },
			{ "main", GetMainSaveString() },
			{ "date", GetDateSaveString() },
			{ "special", GetSpecialSaveString() },
			{ "boss", PendingBossCarTier != null ? pendingBossCarTier + "" : string.Empty },
			{ "freefuel", FreeFuelRefillUsed.ToBitString() },
			{ "starterpacks", GetStarterPackSaveString() }
		};

		SaveManager.Instance.SetString(PrefsKey, Helper.DictionaryToString(values, SaveSeparator3));
		SaveManager.Instance.SetString(OtherPrefsKey, GetOtherSaveString());
	}

	/// <summary>
	/// The main save must load before the offer JSON, and the Choose calls it triggers request
	/// saves, which are flushed at the end.
	/// </summary>
	public void Load() {
		isSavingSuppressed = true;
		Load(Helper.ParseStringToDictionary(SaveManager.Instance.GetString(PrefsKey), SaveSeparator3));
		LoadOther(SaveManager.Instance.GetString(OtherPrefsKey));
		isSavingSuppressed = false;
		if (anySaveRequestsWhileSuppressed)
		{
			anySaveRequestsWhileSuppressed = false;
			Save();
		}
	}

	/// <summary>
	/// An empty dictionary means no save exists yet, so both promotion sets are rolled fresh. Empty
	/// tier blocks keep Init's empty lists. A missing date, a "0" date or a past midnight re-rolls
	/// the normal promotions, and a missing special list rebuilds it.
	/// </summary>
	void Load(Dictionary<string, string> save) {
		if(save.Count > 0) {
			string value = save.ContainsKey("main") ? save["main"] : string.Empty;
			string[] blocks = value.Split(SaveSeparator2);
			for(int i = 0; i < 5; i++) {
				if(!string.IsNullOrEmpty(blocks[i])) {
					List<string> items = new List<string>(blocks[i].Split(SaveSeparator1));
					usedNormalPromotions[i + 1] = items;
				}
			}

			value = save.ContainsKey("date") ? save["date"] : string.Empty;
			if(!string.IsNullOrEmpty(value)) {
				if(value == "0") { // backwards compatibility for players with 0 in that field
					ChooseNormalPromotions();
				} else {
					normalPromotionStartDate = new DateTime(long.Parse(value));
					if(SecondsUntilDayEnd < 0) {
						ChooseNormalPromotions();
					}
				}
			} else {
				ChooseNormalPromotions();
			}

			value = save.ContainsKey("special") ? save["special"] : string.Empty;
			if(!string.IsNullOrEmpty(value)) {
				specialPromotions = new List<string>(value.Split(SaveSeparator1));
			} else {
				ChooseSpecialPromotions();
			}
			value = save.ContainsKey("boss") ? save["boss"] : string.Empty;
			if(!string.IsNullOrEmpty(value)) {
				pendingBossCarTier = int.Parse(value);
			}

			value = save.ContainsKey("starterpacks") ? save["starterpacks"] : string.Empty;
			if(!string.IsNullOrEmpty(value)) {
				string[] starterPackDetailsArray = value.Split(SaveSeparator1);
				starterPackPromptCounter = int.Parse(starterPackDetailsArray[0]);
				currentStarterPackId = starterPackDetailsArray[1];
				newStarterPackId = starterPackDetailsArray[2];
				// "0" maps to now, so a saved entry without a pack reads as already expired.
				currentStarterPackEnd = starterPackDetailsArray[3] == "0" ? DateTime.Now : new DateTime(long.Parse(starterPackDetailsArray[3]));
				firstBossRaced = starterPackDetailsArray[4] == "1";
			}

			FreeFuelRefillUsed = save.ContainsKey("freefuel") && save["freefuel"] == "1";
		} else {
			ChooseNormalPromotions();
			ChooseSpecialPromotions();
		}
		DebugRefresh();
	}

	/// <summary>
	/// Unparsable or missing JSON clears all one-time and lootbox offer state instead of failing.
	/// </summary>
	void LoadOther(string loadString) {
		if(!string.IsNullOrEmpty(loadString)) {
			try {
				SaveContainer saveContainer = MIVEFEN.LitJson.JsonMapper.ToObject<SaveContainer>(loadString);

				usedOneTimeOfferIds = saveContainer.usedOneTimeOfferIds;
				activeOneTimeOffers = saveContainer.activeOneTimeOffers;

				PruneInvalidPacksOneTimeOffers();

				activeSpecialLootboxOffer = saveContainer.activeSpecialLootboxOffer;

				PruneEndedSpecialLootboxOffer();
			} catch(Exception) {
				ResetOther();
			}
		} else {
			ResetOther();
		}
	}

	void ResetOther() {
		usedOneTimeOfferIds = new List<string>();
		activeOneTimeOffers = new List<OneTimeOfferStatus>();
		activeSpecialLootboxOffer = null;
	}

	/// <summary>
	/// Schedules a reminder one hour before the pack ends, only if more than an hour remains.
	/// Example: 5400 seconds left gives a notification 1800 seconds from now.
	/// </summary>
	void SetNotifications() {
		if(HasStarterPackActive()) {
			StarterPackData starterPackData = Array.Find(Data.shopData.starterPacks, sp => sp.id == currentStarterPackId);
			if(starterPackData != null && (SecondsUntilCurrentPackEnd - 3600) > 0) {
				Notifications.Instance.CreateNotification("starterpack", DateTime.Now.AddSeconds(SecondsUntilCurrentPackEnd - 3600), LocalizationManager.GetText("notif_starter_pack_1").Form(LocalizationManager.GetText("starter_pack_label"), starterPackData.discountPercent.ToString()), LocalizationManager.GetText("notif_starter_pack_2"));
			}
		}
	}

	/// <summary>
	/// Runs only when the app goes to the background and the pause event is not suppressed.
	/// </summary>
	void OnApplicationPause(bool pause) {
		if (Global.PauseEventSuppressed()) {
			return;
		}
		if(pause) {
			SetNotifications();
		}
	}

	void OnApplicationQuit() {
		SetNotifications();
	}

	/// <summary>
	/// Public mirror of each tier's current normal promo car, refreshed after rolls and purchases
	/// for inspection.
	/// </summary>
	void DebugRefresh() {
		debugPreview = new List<string>() {
			GetNormalPromoCar(1),
			GetNormalPromoCar(2),
			GetNormalPromoCar(3),
			GetNormalPromoCar(4),
			GetNormalPromoCar(5)
		};
	}

	static string GetTag() {
		return "[PromotionManager] ";
	}
}
