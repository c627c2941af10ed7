/*
 * Keeps the car catalog and the player's garage of owned cars, and runs the timers for car and
 * upgrade deliveries. Init builds id lookups for cars and decals from GameData first, then
 * restores the current car id and the owned cars from SaveManager strings. Owned cars sit in
 * playerCars keyed by car id. The garage is saved as those ids joined by '.', and each PlayerCar
 * saves itself. Delivery checks are rescheduled with Invoke for the soonest remaining delivery.
 * When the app pauses or quits, the pending deliveries become scheduled notifications. Static
 * events let other code react to purchases, deliveries, customization and blueprints.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using MIVEFEN.Localization;

public class CarManager : MonoBehaviour {
    /// <summary>
    /// Each event starts with an empty delegate, so it can be raised without a null check even when
    /// nothing has subscribed.
    /// </summary>
    public static event Action PlayerCarCustomizedEvent = () => {};
    public static event Action PlayerCarUpgradePurchasedEvent = () => {};
    public static event Action BlueprintReceivedEvent = () => {};
    public static event Action<CarData> CarBoughtEvent = (CarData c) => {};
    public static event Action<CarData> CarDeliveredEvent = (CarData c) => {};

    /// <summary>
    /// While this is true, FitPendingUpgrades fits nothing and polls again every 10 seconds.
    /// </summary>
    public bool suppressAutomaticFitting;

    private const string PlayerCarCountPrefsKey = "PlayerCarCount";
    private const string PlayerCarBasePrefsKey = "PlayerCar";

    private const char SaveSeparator = '.';

    private const string PrefsKey = "PlayerCars";
    private const string CurrentCarPrefsKey = "CurrentPlayerCar";
    private const string PreRaceUpgradesPrefsKey = "PreRaceUpgrades";
    private const string BlankBlueprintId = "bp_blank";

    /// <summary>
    /// Snapshot of the current car's used upgrades, taken by RecordPreRaceUpgrades. It is null when
    /// no snapshot is held, and RestorePreRaceUpgrades reads .Value, so a record must come first.
    /// </summary>
    public UpgradeVals? preRacePlayerUpgrades;
    /// <summary>
    /// Set on purchase when the garage was empty, and on load to the first saved id that is
    /// recognised.
    /// </summary>
    public string firstBoughtCar;

    /// <summary>
    /// Catalog keyed by car id. When the configuration repeats an id, the first entry is kept and
    /// the rest only log a warning.
    /// </summary>
    private Dictionary<string, CarData> cars = new Dictionary<string, CarData>();
    private Dictionary<string, PlayerCar> playerCars = new Dictionary<string, PlayerCar>();
    private Dictionary<string, DecalData> decals = new Dictionary<string, DecalData>();

    public List<CarColorPreset> colors = new List<CarColorPreset>();
    public List<Color> decalColors = new List<Color>();
    public List<SubPart> subParts = new List<SubPart>();

    /// <summary>
    /// Lazily creates the manager on first access, so callers never need to call Create themselves.
    /// </summary>
    public static CarManager Instance {
        get {
            if (!instance) Create();
            return instance;
        }
    }
    
    private static CarManager instance;

    private string currentPlayerCarId;

    /// <summary>
    /// Rebuilt from scratch by RefreshPendingUpgradeDeliveries and drained as FitPendingUpgrades
    /// fits groups.
    /// </summary>
    private List<PlayerCar.DeliveryGroup> pendingUpgradeDeliveries = new List<PlayerCar.DeliveryGroup>(10);

    /// <summary>
    /// AutoAdjustCurrentPlayerCar lowers upgrades in this order, wrapping back to the start.
    /// </summary>
    private UpgradeType[] autoUpgradeOrder = new UpgradeType[] {
        UpgradeType.Engine, UpgradeType.Turbo, UpgradeType.Gearbox, UpgradeType.Tires, UpgradeType.Nitro, UpgradeType.Intake, UpgradeType.Body
    };
    
    /// <summary>
    /// Spawns the manager and a PlayerCarViewer on the persistent anchor, only when no instance
    /// exists yet.
    /// </summary>
    public static void Create() {
        if (!instance) {
            instance = CreationHelper.SpawnScriptInstance<CarManager>(PersistentAnchor.Get());
            instance.Init();
            CreationHelper.SpawnScriptInstance<PlayerCarViewer>(PersistentAnchor.Get());
        }
    }

    /// <summary>
    /// SetupData must run before Load, because LoadPlayerCars drops every saved id that is not in
    /// the cars catalog.
    /// </summary>
    private void Init() {
        SetupData();
        Load();
    }

    private void SetupData() {
        GameData data = GameData.instance;

        for (int i = 0; i < data.cars.Length; i++) {
            CarData car = data.cars[i];
            if (!cars.ContainsKey(car.id))
                cars.Add(car.id, car);
            else
                Ext.LogWarning("Duplicate car id in configuration", "id", car.id);
        }
        for (int i = 0; i < data.decals.Length; i++) {
            DecalData decal = data.decals[i];
            if (!decals.ContainsKey(decal.id))
                decals.Add(decal.id, decal);
            else
                Ext.LogWarning("Duplicate car decal id in configuration", "id", decal.id);
        }

        // The lists are built new from the configuration arrays, so adding or removing entries
        // here leaves GameData's arrays unchanged.
        colors = new List<CarColorPreset>(data.carColors);
        decalColors = new List<Color>(data.carDecalColors);
        subParts = new List<SubPart>(data.subParts);
    }
    
    /// <summary>
    /// Does nothing for an already owned or unknown id. A skipped delivery can make the car current
    /// and raises CarDeliveredEvent at once. Otherwise the delivery starts and
    /// RefreshPendingCarDeliveries schedules its check.
    /// </summary>
    public void BuyCar(string id, bool skipDelivery, int colorId = 0, bool setAsUsedIfSkipped = true) {
        if (!playerCars.ContainsKey(id)) {
            CarData car = GetCar(id);
            if (car == null) {
                Debug.LogWarning(GetTag() + "Attempted to buy car with invalid id: '" + id + "'");
                return;
            }
            // The count is taken before the Add below, so 0 means this is the player's first car.
            if (GetPlayerCarCount() == 0)
                firstBoughtCar = id;
            PlayerCar playerCar = new PlayerCar();
            playerCar.carId = id;
            playerCar.Save(true);
            playerCars.Add(id, playerCar);
            playerCar.currentColorId = colorId;
            playerCar.SetCurrentDecalToDefault();
            playerCar.SetCurrentPartGroupToDefault();
            if (skipDelivery) {
                if (setAsUsedIfSkipped) {
                    CurrentPlayerCar = playerCar;
                }
            } else {
                playerCar.StartDelivery();
            }
            // Cars that are not upgradable get every upgrade set to level 5.
            if (!cars[id].upgradable) {
                playerCar.SetAllUpgrades(5);
            }
            playerCar.SetCurrentDecalToDefault();
            // The id list is written after the Add, so the saved garage includes the new car.
            SavePlayerCars();
            GameServices.TryReportCollectedCars(GetPlayerCarCount());
            AchievementManager.Instance.CarBought();
            CarBoughtEvent(car);
            if (skipDelivery) {
                CarDeliveredEvent(car);
            } else {
                RefreshPendingCarDeliveries();
            }
        }
    }
    
    public bool IsCarOwned(string id) {
        return playerCars.ContainsKey(id);
    }

    /// <summary>
    /// Scans every owned car instead of stopping early. The result is true when any car has isNew
    /// set.
    /// </summary>
    public bool AnyNewCars() {
        bool newCars = false;
        foreach (var pair in playerCars) {
            if (pair.Value.isNew)
                newCars = true;
        }
        return newCars;
    }

    public CarData GetCar(string id) {
        if (cars.ContainsKey(id))
            return cars[id];
        return null;
    }

    private CarData GetCarByModel(string modelId) {
        foreach (var pair in cars) {
            if (pair.Value.modelId == modelId) {
                return pair.Value;
            }
        }
        return null;
    }

    /// <summary>
    /// The Car filter returns a one-element array that holds null for an unknown id, and it ignores
    /// excludeOwned and buyable. Filters other than Tier and Car return an empty array. Note that
    /// excludeOwned defaults to false here but to true in GetCarsByTier.
    /// </summary>
    public CarData[] GetCars(CarFilterType filter, string value, bool excludeOwned = false) {
        switch (filter) {
            case CarFilterType.Tier:
                return GetCarsByTier(value, excludeOwned);
            case CarFilterType.Car:
                return new CarData[] { GetCar(value) };
            default:
                return new CarData[0];
        }
    }
    
    public CarData[] GetCarsByTier(string tierId, bool excludeOwned = true) {
        // int.Parse throws FormatException for a non-numeric tierId. For example, "2" selects
        // buyable tier-2 cars.
        int tier = int.Parse(tierId);
        return GetCars(car => car.tier == tier, excludeOwned);
    }

    /// <summary>
    /// Counts the cars GetCarsByTier would return, without building the array.
    /// </summary>
    public int GetCarCountForTier(int tier, bool excludeOwned = true) {
        int count = 0;
        foreach (var pair in cars) {
            var car = pair.Value;
            bool exclude = excludeOwned && playerCars.ContainsKey(car.id);
            if (!exclude && car.tier == tier && car.buyable) {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Only buyable catalog cars pass, and owned ones are skipped when excludeOwned is set. The
    /// order follows the dictionary's enumeration.
    /// </summary>
    public CarData[] GetCars(Predicate<CarData> predicate, bool excludeOwned = true) {
        List<CarData> carsList = new List<CarData>();
        foreach (var pair in cars) {
            var car = pair.Value;
            bool exclude = excludeOwned && playerCars.ContainsKey(car.id);
            if (!exclude && predicate(car) && car.buyable) {
                carsList.Add(pair.Value);
            }
        }
        return carsList.ToArray();
    }

    /// <summary>
    /// Answers from the stored current car id alone. It does not check playerCars.
    /// </summary>
    public bool PlayerHasAnyCars() {
        return !string.IsNullOrEmpty(currentPlayerCarId);
    }

    public PlayerCar GetPlayerCar(string id) {
        if (string.IsNullOrEmpty(id))
            return null;
        if (!playerCars.ContainsKey(id))
            return null;
        return playerCars[id];
    }

    public PlayerCar[] GetPlayerCars() {
        PlayerCar[] result = new PlayerCar[playerCars.Count];
        playerCars.Values.CopyTo(result, 0);
        return result;
    }

    public PlayerCar[] GetPlayerCarsByTier(int tier, bool includeDelivered = true) {
        List<PlayerCar> result = new List<PlayerCar>();
        foreach (var pair in playerCars) {
            if (pair.Value.Data.tier == tier) {
                if (includeDelivered || !pair.Value.IsBeingDelivered) {
                    result.Add(pair.Value);
                }
            }
        }
        return result.ToArray();
    }

    public int GetPlayerCarCount() {
        return playerCars.Count;
    }

    /// <summary>
    /// Starts at 1, so an empty garage, or one holding only cars of tier 1 or lower, gives 1.
    /// </summary>
    public int GetHighestPlayerCarTier() {
        int highestTier = 1;
        foreach (var pair in playerCars) {
            int tier = pair.Value.Data.tier;
            if (tier > highestTier)
                highestTier = tier;
        }
        return highestTier;
    }

    /// <summary>
    /// Null entries and entries without Data are skipped with a warning instead of being counted.
    /// </summary>
    public int GetPlayerCarCountForTier(int tier) {
        int count = 0;
        foreach (var pair in playerCars) {
            if (pair.Value == null) {
                Debug.LogWarningFormat("null entry in dictionary for key {0}", pair.Key);
                continue;
            }
            if (pair.Value.Data == null) {
                Debug.LogWarningFormat("null player car data for key {0}", pair.Key);
                continue;
            }
            if (pair.Value.Data.tier == tier)
                count++;
        }
        return count;
    }

    /// <summary>
    /// A car is counted once for each matching entry in tiers. For example, tiers {2,2} with one
    /// tier-2 car gives 2.
    /// </summary>
    public int GetPlayerCarCountForTiers(int[] tiers) {
        int count = 0;
        foreach (var pair in playerCars) {
            CarData data = pair.Value.Data;
            for (int j = 0; j < tiers.Length; j++) {
                if (data.tier == tiers[j])
                    count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Returns the id of the highest-rated car that is in one of the tiers and not being delivered,
    /// or null. A rating must be above 0 to count, ties keep the first car found, and break avoids
    /// rating a car twice when tiers repeats a value.
    /// </summary>
    public string GetBestPlayerCarForTiers(int[] tiers) {
        int maxRating = 0;
        PlayerCar maxRatingPlayerCar = null;
        foreach (var pair in playerCars) {
            CarData data = pair.Value.Data;
            for (int j = 0; j < tiers.Length; j++) {
                if (data.tier == tiers[j]) {
                    int rating = pair.Value.GetRating();
                    if (rating > maxRating && !pair.Value.IsBeingDelivered) {
                        maxRating = rating;
                        maxRatingPlayerCar = pair.Value;
                    }
                    break;
                }
            }
        }
        if (maxRatingPlayerCar != null)
            return maxRatingPlayerCar.carId;
        return null;
    }

    /// <summary>
    /// The same search as GetBestPlayerCarForTiers, except that cars still being delivered also
    /// qualify. The winner becomes the current car.
    /// </summary>
    public void SelectBestPlayerCarForTiers(int[] tiers) {
        int maxRating = 0;
        PlayerCar maxRatingPlayerCar = null;
        foreach (var pair in playerCars) {
            CarData data = pair.Value.Data;
            for (int j = 0; j < tiers.Length; j++) {
                if (data.tier == tiers[j]) {
                    int rating = pair.Value.GetRating();
                    if (rating > maxRating) {
                        maxRating = rating;
                        maxRatingPlayerCar = pair.Value;
                    }
                    break;
                }
            }
        }
        if (maxRatingPlayerCar != null) {
            CurrentPlayerCar = maxRatingPlayerCar;
        } else {
            Debug.LogWarningFormat("No player cars found with tiers {0}", string.Join(",", Ext.Map(tiers, x => x.ToString()).ToArray()));
        }
    }

    /// <summary>
    /// The setter persists the new id straight away.
    /// </summary>
    public string CurrentPlayerCarId {
        get { return currentPlayerCarId; }
        set {
            currentPlayerCarId = value;
            SaveCurrentPlayerCar();
        }
    }

    public PlayerCar CurrentPlayerCar {
        // Gives null when no id is set or the id is not owned.
        get { return currentPlayerCarId == null || !playerCars.ContainsKey(currentPlayerCarId) ? null : playerCars[currentPlayerCarId]; }
        set {
            currentPlayerCarId = value.carId;
            SaveCurrentPlayerCar();
        }
    }

    public CarData CurrentPlayerCarData {
        get { return CurrentPlayerCar == null ? null : cars[CurrentPlayerCar.carId]; }
    }

    public int CurrentPlayerCarTier {
        // Falls back to tier 1 when there is no current car.
        get { return CurrentPlayerCar == null ? 1 : cars[CurrentPlayerCar.carId].tier; }
    }

    /// <summary>
    /// Unknown ids fall back to decal "1". If "1" is missing too, the indexer throws
    /// KeyNotFoundException.
    /// </summary>
    public DecalData GetDecal(string id) {
        if (!decals.ContainsKey(id))
            id = "1";
        return decals[id];
    }

    public CarDecalData GetCarDecal(string carId, string decalId) {
        // Array.Find gives null when the car lists no decal with that id.
        return Array.Find(cars[carId].decals, d => d.decalId == decalId);
    }

    /// <summary>
    /// Uses the first catalog car whose modelId matches.
    /// </summary>
    public CarPartGroupData GetPartGroupForModel(string modelId, string partId) {
        CarData car = GetCarByModel(modelId);
        return Array.Find(car.partGroups, group => group.id == partId);
    }
    
    public CarPartGroupData GetPartGroup(string carId, string partId) {
        CarData car = GetCar(carId);
        return Array.Find(car.partGroups, group => group.id == partId);
    }

    /// <summary>
    /// Ids at or beyond the end of colors give a plain white preset.
    /// </summary>
    public CarColorPreset GetColor(int id) {
        if (colors.Count <= id) {
            return new CarColorPreset(Color.white, Color.white);
        } else {
            return colors[id];
        }
    }

    /// <summary>
    /// colorIndex indexes the car's colorIds, which holds indexes into colors. For example, with
    /// colorIds {3,7}, index 1 gives colors[7] and index 2 gives white.
    /// </summary>
    public CarColorPreset GetColor(string carId, int colorIndex) {
        CarData data = GetCar(carId);
        if (colorIndex >= data.colorIds.Length || colorIndex < 0) {
            return new CarColorPreset(Color.white, Color.white);
        } else {
            return colors[data.colorIds[colorIndex]];
        }
    }

    /// <summary>
    /// Ids past the end of decalColors fall back to white.
    /// </summary>
    public Color GetDecalColor(int id) {
        if (decalColors.Count <= id) {
            return Color.white;
        } else {
            return decalColors[id];
        }
    }

    public SubPart GetSubPart(int id) {
        return subParts.Find(sp => sp.id == id);
    }

    public SubPart GetSubPart(string invId) {
        return subParts.Find(sp => sp.invId == invId);
    }

    /// <summary>
    /// Number of frames LoadPlayerCars waits before the first check of car deliveries.
    /// </summary>
    private const int PendingCarDeliveryPollInvokeFrameDelay = 10;

    private IEnumerator RefreshPendingCarDeliveriesAfterDelay() {
        // Each yield null waits one frame, so the check runs 10 frames later.
        for (int i = 0; i < PendingCarDeliveryPollInvokeFrameDelay; i++)
            yield return null;
        RefreshPendingCarDeliveries();
    }

    /// <summary>
    /// Cars whose delivery has started and no longer counts as being delivered are completed here.
    /// The smallest DeliverySeconds left among the rest sets the next run. For example, cars with
    /// 30 and 90 left reschedule this after 30.
    /// </summary>
    private void RefreshPendingCarDeliveries() {
        int minTime = int.MaxValue;
        foreach (var pair in playerCars) {
            PlayerCar car = pair.Value;
            if (car.WasDeliveryStarted) {
                if (!car.IsBeingDelivered) {
                    CarDelivered(car, false);
                } else {
                    int time = car.DeliverySeconds;
                    if (time < minTime)
                        minTime = time;
                }
            }
        }
        // Cancelling first leaves at most one check scheduled, however many times this runs.
        this.CancelInvoke(RefreshPendingCarDeliveries);
        if (minTime != int.MaxValue) {
            // A remaining time of zero or less is raised to 1, so the next check is never
            // scheduled with no delay.
            if (minTime <= 0)
                minTime = 1;
            this.Invoke(RefreshPendingCarDeliveries, minTime);
        }
    }

    /// <summary>
    /// carId must belong to an owned car, since GetPlayerCar returns null otherwise.
    /// </summary>
    public void SkipCarDelivery(string carId) {
        PlayerCar playerCar = GetPlayerCar(carId);
        if (playerCar.IsBeingDelivered) {
            CarDelivered(playerCar, true);
        } else {
            Debug.LogError("Attempted to skip delivery of car which was not being delivered: " + carId);
        }
    }

    private void CarDelivered(PlayerCar playerCar, bool deliverySkipped) {
        playerCar.MarkDelivered(deliverySkipped);
        CarDeliveredEvent(playerCar.Data);
        // The delivery window is shown only for deliveries that finished by themselves, not for
        // skipped ones.
        if (!deliverySkipped && DeliveryWindow.instance != null) {
            DeliveryWindow.instance.SetDeliveredCar(playerCar.carId);
            DeliveryWindow.instance.Show();
        }
    }

    /// <summary>
    /// Collects every car's pending upgrade groups into the shared list, then reschedules the fit
    /// timer.
    /// </summary>
    public void RefreshPendingUpgradeDeliveries() {
        pendingUpgradeDeliveries.Clear();
        foreach (var pair in playerCars) {
            pair.Value.AddPendingDeliveriesTo(pendingUpgradeDeliveries);
        }
	    RefreshPendingUpgradeDeliveryTime();
    }

    /// <summary>
    /// Schedules a single FitPendingUpgrades one second after the soonest group time. For example,
    /// times 40 and 120 schedule it at 41. When refreshTimes is set, each group's time is first
    /// recomputed from its car, because the stored times date from when the list was built.
    /// </summary>
    private void RefreshPendingUpgradeDeliveryTime(bool refreshTimes = false) {
        this.CancelInvoke(FitPendingUpgrades);
        if (pendingUpgradeDeliveries.Count > 0) {
            int minTime = int.MaxValue;
            foreach (var group in pendingUpgradeDeliveries) {
                if (refreshTimes)
                    group.time = GetPlayerCar(group.id).UpgradeDeliverySeconds(group.type);
                minTime = Mathf.Min(minTime, group.time); 
            }
            if (minTime != int.MaxValue) {
                this.Invoke(FitPendingUpgrades, minTime + 1); // makes sure it's actually delivered
            } else {
                Debug.LogWarning("Found pending deliveries but fallback timeout was not set");
            }
        }
    }

    /// <summary>
    /// Fits every group whose upgrade has arrived, shows the delivery window for it, and
    /// reschedules with fresh times for what remains.
    /// </summary>
    private void FitPendingUpgrades() {
        if (suppressAutomaticFitting) {
            this.Reinvoke(FitPendingUpgrades, 10); // poll every 10 seconds until no longer suppressed
            return;
        }
        List<PlayerCar.DeliveryGroup> fittedGroups = new List<PlayerCar.DeliveryGroup>();
        foreach (var group in pendingUpgradeDeliveries) {
            PlayerCar playerCar = GetPlayerCar(group.id);
            if (!playerCar.IsUpgradeBeingDelivered(group.type)) {
                playerCar.SetUsedUpgradeStageToOwned(group.type);
                fittedGroups.Add(group);
                if (DeliveryWindow.instance != null) {
                    DeliveryWindow.instance.SetDeliveredUpgrade(group.id, group.type, playerCar.GetUsedUpgradeStage(group.type));
                    DeliveryWindow.instance.Show();
                }
            }
        }
        // Fitted groups are removed after the loop, because removing from the list while foreach
        // enumerates it would throw InvalidOperationException.
        foreach (var group in fittedGroups) {
            pendingUpgradeDeliveries.Remove(group);
        }
        if (pendingUpgradeDeliveries.Count > 0) {
            RefreshPendingUpgradeDeliveryTime(true);
        }
    }

    /// <summary>
    /// Lowers levels one step at a time, walking autoUpgradeOrder in a cycle and skipping levels
    /// already at 0, until the rating is at or below underRating or 100 steps have passed. For
    /// example, rating 520 with target 500: Engine down gives 510, then Turbo down gives 498 and it
    /// stops. Refresh is called because the level edits don't mark the params dirty.
    /// </summary>
    public void AutoAdjustCurrentPlayerCar(int underRating) {
        CarParams carParams = CurrentPlayerCar.GetParams();
        for (int i = 0, j = 0; carParams.Rating > underRating && i < 100; i++) {
            UpgradeType upgradeType = autoUpgradeOrder[j % autoUpgradeOrder.Length];
            if (carParams.upgradeLevels[upgradeType] > 0) {
                carParams.upgradeLevels[upgradeType]--;
                carParams.Refresh();
                if (carParams.Rating <= underRating)
                    break;
            }
            j++;
        }
        CurrentPlayerCar.SetAllUpgrades(carParams.upgradeLevels);
    }

    public void RecordPreRaceUpgrades() {
        preRacePlayerUpgrades = CurrentPlayerCar.GetUsedUpgrades();
    }

    public void ClearPreRaceUpgrades() {
        preRacePlayerUpgrades = null;
    }

    public void RestorePreRaceUpgrades() {
        // Needs a prior RecordPreRaceUpgrades, since .Value throws InvalidOperationException when
        // no snapshot is held.
        CurrentPlayerCar.SetAllUpgrades(preRacePlayerUpgrades.Value);
        preRacePlayerUpgrades = null;
    }

    public void MarkPlayerCarCustomized() {
        PlayerCarCustomizedEvent();
    }

    public void MarkPlayerCarUpgraded() {
        PlayerCarUpgradePurchasedEvent();
    }
    
    /// <summary>
    /// True while any upgrade group is pending or any owned car is still arriving.
    /// </summary>
    public bool AnyDeliveriesActive() {
        if (pendingUpgradeDeliveries.Count > 0)
            return true;
        foreach (var pair in playerCars) {
            if (pair.Value.IsBeingDelivered) {
                return true;
            }
        }
        return false;
    }

    // "blueprints"
    public BlueprintData GetBlueprintData(int blueprintId) {
        return GameData.instance.blueprints.Find(b => b.id == blueprintId);
    }
    
    public BlueprintData GetBlueprintData(Predicate<BlueprintData> pred) {
        return GameData.instance.blueprints.Find(pred);
    }

    /// <summary>
    /// Both public overloads find the blueprint, by inventory id or by numeric id, warn and stop
    /// when none matches, then share the private AddBlueprint.
    /// </summary>
    public void AddBlueprint(string blueprintInvId) {
        BlueprintData blueprintData = GetBlueprintData(b => b.invId == blueprintInvId);
        if (blueprintData == null) {
            Debug.LogWarning("Invalid blueprint inventory id: " + blueprintInvId);
            return;
        }
        AddBlueprint(blueprintData);
    }

    public void AddBlueprint(int blueprintId) {
        BlueprintData blueprintData = GetBlueprintData(blueprintId);
        if (blueprintData == null) {
            Debug.LogWarning("Invalid blueprint data id: " + blueprintId);
            return;
        }
        AddBlueprint(blueprintData);
    }
    
    private void AddBlueprint(BlueprintData blueprint) {
        CarData carData = GetCar(blueprint.carId);
        if (carData == null) {
            Debug.LogWarning("Malformed blueprint data: no car with id: " + blueprint.carId);
            return;
        }
        // A blank blueprint is granted instead when the car is already owned or PlayerData.HasItem
        // reports the car's blueprintCount. BlueprintReceivedEvent fires in either case.
        bool wouldExceedMaxBlueprints = PlayerData.HasItem(blueprint.invId, carData.blueprintCount);
        if (IsCarOwned(carData.id) || wouldExceedMaxBlueprints) {
            PlayerData.AddItem(BlankBlueprintId, 1);
        } else {
            PlayerData.AddItem(blueprint.invId, 1);
        }
        BlueprintReceivedEvent();
    }

    public int GetOwnedBlueprintCount(string carId) {
        // Uses the first blueprint for the car, and gives 0 when the car has none.
        BlueprintData blueprintData = GetBlueprintData(b => b.carId == carId);
        return blueprintData != null ? PlayerData.GetItemQuantity(blueprintData.invId) : 0;
    }

    public int GetBlankBlueprintCount() {
        return PlayerData.GetItemQuantity(BlankBlueprintId);
    }

    public bool TrySpendingBlankBlueprints(int count) {
        return PlayerData.TryRemoveItem(BlankBlueprintId, count);
    }

    /// <summary>
    /// Restores the current car id before the owned cars.
    /// </summary>
    public void Load() {
        LoadCurrentPlayerCar();
        LoadPlayerCars();
    }

    public void SaveCurrentPlayerCar() {
        SaveManager.Instance.SetString(CurrentCarPrefsKey, currentPlayerCarId);
    }
    
    public void LoadCurrentPlayerCar() {
        currentPlayerCarId = SaveManager.Instance.GetString(CurrentCarPrefsKey);
    }
    
    public void LoadPlayerCars() {
        playerCars.Clear();
        // The saved value is ids joined by '.'. For example, "c1.c2" restores two cars.
        string carIds = SaveManager.Instance.GetString(PrefsKey);
        int numCars = 0;
        if (!string.IsNullOrEmpty(carIds)) {
            string[] idList = carIds.Split(SaveSeparator);
            foreach (string id in idList) {
                if (cars.ContainsKey(id)) {
                    if (!playerCars.ContainsKey(id)) {
                        if (numCars == 0)
                            firstBoughtCar = id;
                        ++numCars;
                    } else {
                        // A repeated id logs a warning, and the Load below replaces the earlier
                        // entry.
                        Ext.LogWarning("Duplicate key in player car: " + id);
                    }
                    playerCars[id] = PlayerCar.Load(id);
                } else {
                    Ext.LogWarning("Gathered id not recognized as car", "id", id);
                }
            }
        } else {
            Ext.LogWarning("No player cars found");
        }
        // After loading, each car fits new upgrades, the upgrade timer is rebuilt, and the car
        // delivery check starts after a short frame delay.
        foreach (var pair in playerCars) {
            pair.Value.FitNewUpgrades();
        }
        RefreshPendingUpgradeDeliveries();
        this.RestartCoroutine(RefreshPendingCarDeliveriesAfterDelay);
    }

    public void SavePlayerCars() {
        StringBuilder ids = new StringBuilder();
        foreach (var pair in playerCars) {
            // Each id is followed by the separator, so with c1 and c2 the builder holds "c1.c2."
            // before RemoveLast.
            ids.Append(pair.Key).Append(SaveSeparator);
            pair.Value.Save();
        }
        ids.RemoveLast();
        SaveManager.Instance.SetString(PrefsKey, ids.ToString());
    }

    /// <summary>
    /// Rebuilds the pending upgrade list, then creates one notification per upgrade group at now
    /// plus its time, and one per arriving car at now plus its DeliverySeconds. Each notification
    /// has a localized body formatted with the upgrade or car name.
    /// </summary>
    private void SetNotifications() {
        RefreshPendingUpgradeDeliveries();
        foreach (var group in pendingUpgradeDeliveries) {
            string notifId = group.GetNotifId();
            string upgradeName = GetUpgradeName(group.type);
            Notifications.Instance.CreateNotification(notifId, System.DateTime.Now.AddSeconds(group.time), upgradeName, string.Format(LocalizationManager.GetText("notif_upg"), upgradeName));
        }
        foreach (var pair in playerCars) {
            PlayerCar car = pair.Value;
            if (car.IsBeingDelivered) {
                string notifId = car.GetNotifId();
                Notifications.Instance.CreateNotification(notifId, System.DateTime.Now.AddSeconds(car.DeliverySeconds), car.Data.displayName, string.Format(LocalizationManager.GetText("notif_car"), car.Data.displayName));
            }
        }
    }

    private string GetUpgradeName(UpgradeType type) {
        // Types missing from the switch keep the engine key.
        string key = "upgrade_name_engine";
        switch (type) {
            case UpgradeType.Engine:
                key = "upgrade_name_engine";
                break;
            case UpgradeType.Turbo:
                key = "upgrade_name_turbo";
                break;
            case UpgradeType.Intake:
                key = "upgrade_name_intake";
                break;
            case UpgradeType.Nitro:
                key = "upgrade_name_nitro";
                break;
            case UpgradeType.Body:
                key = "upgrade_name_body";
                break;
            case UpgradeType.Tires:
                key = "upgrade_name_tires";
                break;
            case UpgradeType.Gearbox:
                key = "upgrade_name_gearbox";
                break;
        }
        return LocalizationManager.GetText(key);
    }

    private void OnApplicationPause(bool paused) {
        // Returns without doing anything while Global.PauseEventSuppressed is true.
        if (Global.PauseEventSuppressed()) {
            return;
        }
        if (!paused) {
            FitPendingUpgrades(); // there could have been upgrades both before and after the pause
            // Rebuilding both delivery timers on resume reschedules them from the current
            // remaining times.
            RefreshPendingUpgradeDeliveries();
            RefreshPendingCarDeliveries();
        } else {
            // On pause, outstanding deliveries become notifications.
            SetNotifications();
        }
    }

    private void OnApplicationQuit() {
        SetNotifications();
    }

    /// <summary>
    /// Picks the first car the dictionary enumerates.
    /// </summary>
    public void DebugSetPlayerCar() {
        PlayerCar car = null;
        foreach (var pair in playerCars) {
            car = pair.Value;
            break;
        }
        CurrentPlayerCar = car;
    }

    public void DebugPrintAllCars() {
        foreach (var s in cars.Keys) {
        }
    }

	/// <summary>
	/// Prefix put in front of this class's log messages.
	/// </summary>
	public static string GetTag() {
		return "[CarManager] ";
	}
}
