/*
 * Describes one car's configuration: the car id, upgrade levels, sub parts, color, decal, part
 * group and power percentages. Stats and rating are derived lazily: Refresh gets the CarData
 * through CarManager and caches the results until SetUpgrades marks them dirty. The engine
 * parameters and a simulated quarter-mile time are derived from these values, and CarDescriptor
 * converts to and from this type.
 */
using System;
using UnityEngine;

[Serializable]
public class CarParams {

	public string id = "1";
    public SubPartGroup subPartGroup = new SubPartGroup();

    /// <summary>
    /// -1 means random. GetColor replaces it with one of the car's colorIds on first use, so later
    /// calls keep that color.
    /// </summary>
    public const int RandomColorId = -1;
    public int colorId = RandomColorId;

    /// <summary>
    /// Unlike color, a random decal is picked again on every GetDecalId call and is never stored.
    /// </summary>
    public const string RandomDecalId = "random";
    public string decalId = "1";

    public UpgradeVals upgradeLevels;

    public int decalColorId;
    public string partGroupId;

    public int powerMultPercent = 100;
    public int baseEngineMultPercent = 100;
    public int ratingOverride = -1;

    /// <summary>
    /// The cached CarData is not serialized, and EnsureValidData fetches it again when needed.
    /// </summary>
    [NonSerialized]
    private CarData carData;

    private StatGroup stats;
    private int rating;
    /// <summary>
    /// Starts true, so the first read of Stats or Rating computes them. Writing upgradeLevels
    /// directly does not set it.
    /// </summary>
    private bool dirty = true;
    public bool isBoosted;
    /// <summary>
    /// Cached simulated time, filled by GetSimTime.
    /// </summary>
    private int? simdPlayerTime;

    public StatGroup Stats {
        get {
            if (dirty) {
                Refresh();
            }
            return stats;
        }
    }
    
    public int Rating {
        get {
            if (dirty) {
                Refresh();
            }
            return rating;
        }
    }

    public int TotalPowerMultPercent {
        get {
            // Boosting scales the percentage with integer math. For example, 100 with a mechanic
            // multiplier of 150 gives 100 * 150 / 100 = 150.
            return isBoosted ? powerMultPercent * GameData.instance.mechanic.helpPowerMultiplierPercent / 100 : powerMultPercent;
        }
    }

    /// <summary>
    /// Fetches the CarData again when none is cached or the cache is for another id. Outside play
    /// mode nothing is fetched.
    /// </summary>
    private void EnsureValidData() {
        if (carData == null || carData.id != id) {
            if (Application.isPlaying) {
                carData = CarManager.Instance.GetCar(id);
                if (carData == null)
                    Debug.LogWarningFormat("CarParams.EnsureValidData() -> carData is null for Id {0}", id);
            }
        }
    }

    /// <summary>
    /// Refuses data for a different id. Null is accepted and clears the cache.
    /// </summary>
    public void SetCarData(CarData carData) {
        if (carData != null && carData.id != this.id) {
            Debug.LogWarning(string.Format("SetCarData() -> Expected ID '{0}' but was given '{1}'", this.id, carData.id));
            return;
        }
        this.carData = carData;
    }

    public bool IsValid() {
        return !string.IsNullOrEmpty(id);
    }

    public void Refresh() {
        EnsureValidData();
        stats = carData.GetUpgradedStats(upgradeLevels, subPartGroup);
        rating = carData.GetUpgradedRating(upgradeLevels, subPartGroup);
        // An empty decal id or "0" is replaced by the car's default decal.
        if (string.IsNullOrEmpty(decalId) || decalId == "0") {
            decalId = carData.GetDefaultCarDecal().decalId;
        } else if (!carData.IsDecalAvailable(decalId)) {
            Debug.LogWarningFormat("CarParams.Refresh() -> DecalId {0} not found for id {1}", decalId, id);
        }
        dirty = false;
    }

    public void SetUpgrades(UpgradeVals upgradeLevels) {
        this.upgradeLevels = upgradeLevels;
        dirty = true;
    }

    public bool IsColorRandom() {
        return colorId == RandomColorId;
    }

    public void SetColorId(int id) {
        colorId = id;
    }

    public CarColorPreset GetColor() {
        if (IsColorRandom()) {
            EnsureValidData();
            colorId = carData.colorIds.GetRandom();
        }
        return CarManager.Instance.GetColor(colorId);
    }

    public string GetDecalId() {
        if (IsDecalRandom()) {
            EnsureValidData();
            return carData.decals.GetRandom().decalId;
        }
        return decalId;
    }

    public bool IsDecalRandom() {
        return decalId == RandomDecalId;
    }

    public CarDecalData GetCarDecal() {
        return CarManager.Instance.GetCar(id).GetCarDecal(decalId);
    }

    public CarPartGroupData GetCarPartGroup() {
        return string.IsNullOrEmpty(partGroupId) ? null : CarManager.Instance.GetPartGroup(id, partGroupId);
    }

    public UnityEngine.Color GetDecalColor() {
        return CarManager.Instance.GetDecalColor(decalColorId);
    }

    public CarEngineParams GetEngineParams() {
        return GetEngineParams(TotalPowerMultPercent, baseEngineMultPercent);
    }

    public CarEngineParams GetEngineParams(int powerMultPercent, int baseEngineMultPercent) {
        CarEngineParams result = new CarEngineParams();
        result.stats = Stats;
        // Casting to FInt before the division keeps it out of int division.
        result.powerMultiplier = ((FInt) powerMultPercent) / 100;
        EnsureValidData();
        result.engineProfile = carData.GetEngineProfile(upgradeLevels.engine);
        // Removes the base car's share of power. For example, base power 200 at 80% subtracts 200
        // * 20 / 100 = 40.
        if (baseEngineMultPercent != 100) {
            var baseEngineStats = carData.stats;
            int reducePower = baseEngineStats.power * (100 - baseEngineMultPercent) / 100;
            result.stats.power -= reducePower;
        }
        result.revPower = GetRevPower();
        return result;
    }

    /// <summary>
    /// Uses the upgraded power, compressed through GameVars when rev power compression is enabled.
    /// </summary>
    private int GetRevPower() {
        int displayPower = Stats.power;
        if (GameVars.revPowerCompressionEnabled) {
            PowerCompressionVals compressionVals = GameVars.revPowerCompression;
            displayPower = compressionVals.GetCompressedValue(displayPower);
        }
        return displayPower;
    }

    /// <summary>
    /// Simulates a quarter-mile race on a Clone and caches the result. Passing force reruns the
    /// simulation.
    /// </summary>
    public int GetSimTime(bool force = false) {
        if (simdPlayerTime == null || force) {
            GameSimulator simulator = new GameSimulator();
            simulator.Setup(Clone(), RaceDistance.Quarter);
            simdPlayerTime = simulator.SimulateCompletionTime();
        }
        return simdPlayerTime.Value;
    }

    public CarDescriptor GetDescriptor() {
        return new CarDescriptor {
            id = id,
            upgrades = upgradeLevels,
            subParts = subPartGroup,
            colorId = colorId,
            decalId = decalId,
            decalColorId = decalColorId,
            partGroupId = partGroupId,
            usesBoost = isBoosted
        };
    }

    public static CarParams FromDescriptor(CarDescriptor def) {
        return new CarParams {
            id = def.id,
            upgradeLevels = def.upgrades,
            subPartGroup = def.subParts ?? new SubPartGroup(),
            colorId = def.colorId,
            decalId = def.decalId,
            decalColorId = def.decalColorId,
            partGroupId = def.partGroupId,
            isBoosted = def.usesBoost
        };
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy, so reference fields such as subPartGroup and the
    /// cached carData are shared with the original.
    /// </summary>
    public CarParams Clone() {
        return MemberwiseClone() as CarParams;
    }

	public string GetTag() {
		return "[CarParams] ";
	}

    public override string ToString() {
        return string.Format("[CarParams: id={0}, decalId={1}, upgradeLevels={2}, colorId={3}, partGroupId={4}]", id, decalId, upgradeLevels, colorId, partGroupId);
    }

}
