/*
 * Keeps the player's persistent state in static members: currencies, level and experience, fuel,
 * ownership flags, name, a custom id and an inventory. After most changes it writes that state
 * through SaveManager. Most fields go into one dot-separated integer string under the player key.
 * Name, id and inventory each have their own key, and fuel is written straight to PlayerPrefs by
 * its setter. Load must run before use; it parses that string or, when nothing is saved, calls
 * Reset. Many mutators raise ChangedEvent, CurrencyAddedEvent or FuelUsedEvent, and ProfileData
 * uses the last two to count lifetime totals.
 */
using UnityEngine;
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using Random = UnityEngine.Random;

public static class PlayerData
{
	private const string PrefsKey = "player";
	private const string LevelPrefsKey = "playerlevel";
	private const string NamePrefsKey = "playername";

	private const string InvPrefsKey = "playerinv";

	private const string FacebookTokenPrefsKey = "fb_token";
	private const string PlayfabCustomIdPrefsKey = "pf_id";

	/// <summary>
	/// Written as the first save field; Load hands the stored value to UpdateSaveFromVersion, so
	/// saves with a lower value go through the migration branch there.
	/// </summary>
	private const int Version = 2;

	public static event EventExtensions.EventDelegate ChangedEvent;
	public static event EventExtensions.EventDelegate<CurrencyType, int> CurrencyAddedEvent;
	public static event EventExtensions.EventDelegate<int> FuelUsedEvent;
	public static event EventExtensions.EventDelegate FuelTankExtendedEvent;
	public static event EventExtensions.EventDelegate UnlimitedFuelBoughtEvent;

	/// <summary>
	/// Load replaces it with the JSON-decoded inventory and Reset clears it; the item methods below
	/// save after changing it.
	/// </summary>
	private static Game.Inventory inventory = new Game.Inventory();

	#region updateable fields
	public static int MaxFuel
	{
		// AddFuel clamps to this value and RefillFuel fills up to it, so the tank extension raises
		// both limits from 10 to 15.
		get { return FuelTankExtension ? 15 : 10; }
	}

	public static bool PremiumMode { get; private set; }
	/// <summary>
	/// ObscuredInt converts implicitly to and from int, so the arithmetic and comparisons below
	/// work on plain int values.
	/// </summary>
	public static ObscuredInt Cash { get; private set; }
	public static ObscuredInt PremiumCurrency { get; private set; }
	public static ObscuredInt VersusCurrency { get; private set; }
	public static ObscuredInt Level { get; private set; }
	public static ObscuredInt Xp { get; private set; }

	public static ObscuredInt Fuel
	{
		get 
		{
			// Fuel lives outside the main save string under its own PlayerPrefs key and defaults
			// to MaxFuel when nothing is stored; with UnlimitedFuel the stored value is ignored
			// and fuel always reads as full.
			return UnlimitedFuel ? MaxFuel : PlayerPrefs.GetInt ("NEW_LOCAL_FUEL_VAL", MaxFuel);
		}
		private set {
			// Saving right after each write keeps fuel persisted even where the main Save is not
			// called.
			PlayerPrefs.SetInt ("NEW_LOCAL_FUEL_VAL", value);
			PlayerPrefs.Save ();
		}
	}

	public static bool FuelTankExtension { get; private set; }
	public static bool UnlimitedFuel { get; private set; }
	public static ObscuredInt MechanicRaces { get; private set; }
	#endregion

	public static float LevelProgress 
	{
		// Example: Xp 50 of 200 needed gives 0.25; once Xp reaches the requirement the bar stops
		// at 0.99 until AwardLevel consumes it. NextLevelXP is at least 1, so this never divides
		// by zero.
		get { return Mathf.Clamp ((float)Xp / (float)NextLevelXP (), 0, 0.99f); }
	}

	#region temporal fields

	public static string Name { get; private set; }
	public static string PlayfabCustomId { get; private set; }
	public static bool ReceivedRewardForFacebook { get; private set; }

	#endregion

	/// <summary>
	/// Call this method when you need to refresh hud 'cause the game
	/// will not do it automatically after every player action (like starting a race)
	/// since it is up to you to decide when /if to do it
	/// </summary>
	public static void Refresh()
	{
		EventExtensions.EventExtensions.Fire (ChangedEvent);
	}

	/// <summary>
	/// Don't call TrySpendingFuel after this 'cause it will automatically refresh inbuilt
	/// </summary>
	public static void AddFuel( int amount, bool allowOverflow = false)
	{
		int toAdd = amount;
		if (!allowOverflow) {
			// Without overflow the amount is clamped to the free tank space: Fuel 8, MaxFuel 10,
			// amount 5 gives toAdd 2. A negative amount or a full tank yields no positive amount,
			// so nothing is saved or fired.
			toAdd = Mathf.Clamp (amount, 0, MaxFuel - Fuel);
		}
		// With overflow any positive amount is added past MaxFuel, while zero or negative amounts
		// are ignored.
		if (toAdd > 0) {
			Fuel += toAdd;
			Save ();
			EventExtensions.EventExtensions.Fire (ChangedEvent);
		}
	}

	public static bool CanSpendFuel( int amount )
	{
		// With UnlimitedFuel, Fuel reads as MaxFuel, so any amount up to the tank size passes.
		return Fuel >= amount;
	}
	
	/// <summary>
	/// Call Refresh() method when it is the right time
	/// </summary>
	/// <returns><c>true</c>, if spending fuel was tryed, <c>false</c> otherwise.</returns>
	public static bool TrySpendingFuel( int amount, bool refresh = true )
	{
		if (CanSpendFuel (amount)) 
		{
			// Unlimited fuel skips the deduction but still fires FuelUsedEvent below, so
			// ProfileData's used-fuel total keeps counting.
			if( !UnlimitedFuel )
				Fuel -= amount;

			EventExtensions.EventExtensions.Fire (FuelUsedEvent, amount);
			Save ();

			if (refresh)
				EventExtensions.EventExtensions.Fire (ChangedEvent);
			return true;
		}
		return false;
	}

	public static bool IsFuelFull()
	{
		return Fuel >= MaxFuel;
	}
	
	/// <summary>
	/// Don't call TrySpendingFuel after this 'cause it will automatically refresh inbuilt
	/// </summary>
	public static void RefillFuel()
	{
		Fuel = MaxFuel;
		Save();
		EventExtensions.EventExtensions.Fire (ChangedEvent);
	}

	public static void SetTankExtended()
	{
		// The flag must be set before RefillFuel so the refill uses the new MaxFuel of 15.
		FuelTankExtension = true;
		EventExtensions.EventExtensions.Fire (FuelTankExtendedEvent);
		RefillFuel ();
	}

	public static void SetUnlimitedFuel()
	{
		UnlimitedFuel = true;
		EventExtensions.EventExtensions.Fire (UnlimitedFuelBoughtEvent);
		RefillFuel ();
	}

	public static void SetMechanicRaces( int races )
	{
		MechanicRaces = races;
		Save ();
	}

	public static void SpendMechanicRace()
	{
		// The guard keeps the counter at zero or above; at zero nothing is saved.
		if (MechanicRaces > 0) {
			MechanicRaces--;
			Save ();
		}
	}

	#region inventory items

	public static void AddItem( string id , int quantity = 1)
	{
		if (string.IsNullOrEmpty (id))
			return;

		inventory.AddItem( id, quantity );
		Save ();
	}

	public static void AddItems( Game.Item[] items )
	{
		foreach( Game.Item item in items )
			inventory.AddItem (item.id, item.quantity);
		Save ();
	}

	public static bool HasItem( string id, int quantity = 1 )
	{
		return inventory.HasItem (id, quantity);
	}

	public static bool TryRemoveItem( string id, int quantity = 1 )
	{
		bool removed = inventory.TryRemoveItem (id, quantity);
		if( removed ) Save ();
		return removed;
	}

	public static bool TryRemoveItems( Game.Item[] items )
	{
		// Every entry is checked against the inventory before the first removal; an empty array
		// counts as success.
		bool removed = items.TrueForAll( i => inventory.HasItem (i.id, i.quantity) );
		if (removed) {
			foreach (Game.Item item in items) {
				inventory.TryRemoveItem (item.id, item.quantity);
			}
		}
		// Saves whenever the array is non-empty, whether or not anything was removed.
		if (items.Length > 0)
			Save ();
		return removed;
	}

	public static int GetItemQuantity( string id )
	{
		return inventory.GetItemQuantity (id);
	}

	public static Game.Item[] GetItems( Predicate<Game.Item> filter)
	{
		return inventory.GetItems (filter);
	}

	public static Game.Item[] GetAllItems()
	{
		return inventory.GetItems ();
	}

	#endregion

	public static void AddReward( Reward reward, bool refresh = true )
	{
		// Reward values are added as given, so a negative field lowers the balance, and only
		// positive ones raise CurrencyAddedEvent. Xp may pass the level threshold here, but
		// leveling happens only through AwardLevel.
		Cash += reward.Cash;
		PremiumCurrency += reward.PremiumCurrency;
		VersusCurrency += reward.VersusCurrency;
		Xp += reward.Xp;
		Save ();
		if (reward.Cash > 0)
			EventExtensions.EventExtensions.Fire (CurrencyAddedEvent, CurrencyType.Cash, reward.Cash);
		if( reward.PremiumCurrency > 0 )
			EventExtensions.EventExtensions.Fire (CurrencyAddedEvent, CurrencyType.Premium, reward.PremiumCurrency);
		if (reward.VersusCurrency > 0)
			EventExtensions.EventExtensions.Fire (CurrencyAddedEvent, CurrencyType.Versus, reward.VersusCurrency);

		if (refresh)
			EventExtensions.EventExtensions.Fire (ChangedEvent);
	}

	public static void AddCurrency( CurrencyType type, int amount, bool refresh = true )
	{
		// A negative amount subtracts with no balance check and fires no CurrencyAddedEvent;
		// unlike TrySpendingCurrency, nothing stops the balance going below zero.
		ChangeCurrencyAmount (type, amount);
		Save ();

		if (amount > 0)
			EventExtensions.EventExtensions.Fire (CurrencyAddedEvent, type, amount);

		if (refresh)
			EventExtensions.EventExtensions.Fire (ChangedEvent);
	}

	public static bool CanSpendCurrency( CurrencyType type, int amount)
	{
		return GetCurrencyAmount (type) >= amount;
	}
	
	/// <summary>
	/// Call Refresh() method when it is the right time
	/// </summary>
	/// <returns><c>true</c>, if spending was tryed, <c>false</c> otherwise.</returns>
	public static bool TrySpendingCurrency( CurrencyType type, int amount )
	{
		// Spending raises no CurrencyAddedEvent, so ProfileData's earned totals are unaffected.
		if (CanSpendCurrency (type, amount)) 
		{
			ChangeCurrencyAmount (type, -amount);
			Save ();
			EventExtensions.EventExtensions.Fire (ChangedEvent);
			return true;
		}
		return false;
	}

	public static bool CanSpendResources( Price price )
	{
		// Each of the three balances must cover its part; one short currency rejects the whole
		// price. Example: Cash 100 and Premium 5 against 50 cash and 10 premium fails.
		if (Cash >= price.Cash 
			&& PremiumCurrency >= price.PremiumCurrency
			&& VersusCurrency >= price.VersusCurrency)
			return true;

		return false;
	}
	
	/// <summary>
	/// Call Refresh() method when it is the right time
	/// </summary>
	/// <returns><c>true</c>, if spending was tryed, <c>false</c> otherwise.</returns>
	public static bool TrySpendingResources( Price price )
	{
		if (CanSpendResources (price)) 
		{
			// Deduction runs only after every balance passed the check, so no currency is taken
			// when another is short.
			PremiumCurrency -= price.PremiumCurrency;
			Cash -= price.Cash;
			VersusCurrency -= price.VersusCurrency;
			Save ();
			EventExtensions.EventExtensions.Fire (ChangedEvent);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Unknown types read as 0, so CanSpendCurrency accepts them only for amounts of 0 or less.
	/// </summary>
	static int GetCurrencyAmount( CurrencyType type )
	{
		switch (type) {
		case CurrencyType.Cash:
			return Cash;
		case CurrencyType.Premium:
			return PremiumCurrency;
		case CurrencyType.Versus:
			return VersusCurrency;
		}
		return 0;
	}

	/// <summary>
	/// Unknown types are ignored, so ChangeCurrencyAmount has no effect on them.
	/// </summary>
	static void SetCurrencyAmount( CurrencyType type, int amount )
	{
		switch (type) {
		case CurrencyType.Cash:
			Cash = amount;
			break;
		case CurrencyType.Premium:
			PremiumCurrency = amount;
			break;
		case CurrencyType.Versus:
			VersusCurrency = amount;
			break;
		}
	}

	static void ChangeCurrencyAmount( CurrencyType type, int amountDelta )
	{
		// Zero deltas skip the write. Example: Cash 120 with delta -20 becomes 100.
		if (amountDelta != 0)
			SetCurrencyAmount (type, GetCurrencyAmount(type) + amountDelta);
	}

	public static void AddExp( int amount )
	{
		Xp += amount;
		Save();
		EventExtensions.EventExtensions.Fire (ChangedEvent);
	}
	
	public static bool IsLevelPending()
	{
		// Stays true while surplus Xp still covers the next requirement, so a large gain may need
		// several AwardLevel calls.
		return Xp >= NextLevelXP ();
	}
	
	public static PlayerLevelData AwardLevel()
	{
		// One level per call, with surplus Xp carried over: Level 3, Xp 250, requirement 200
		// leaves Xp 50 and Level 4. The returned data belongs to the finished level, read before
		// the increment; null means no level was pending.
		int nextLevelXp = NextLevelXP ();
		if (Xp >= nextLevelXp) {
			Xp -= nextLevelXp;
			PlayerLevelData levelData = GameData.instance.GetLevelData (Level);
			if( levelData.refillFuel)
				RefillFuel();
			Level++;
			EventExtensions.EventExtensions.Fire (ChangedEvent);
			return levelData;
		}
		return null;
	}

	public static int NextLevelXP()
	{
		// A zero or negative requirement becomes 1, which keeps LevelProgress from dividing by
		// zero.
		int xp = GameData.instance.GetLevelData (Level).xpToNextLevel;
		return xp > 0 ? xp : 1;
	}

	public static bool IsPremium()
	{
		return PremiumMode;
	}

	public static void SetPremium()
	{
		PremiumMode = true;
		Save ();
	}

	public static void SetName( string name )
	{
		Name = name;
		Save ();
	}

	public static void SetReceivedFacebookReward( bool received )
	{
		ReceivedRewardForFacebook = received;
		Save ();
	}

	public static void SetPlayfabCustomId( string id )
	{
		PlayfabCustomId = id;
		Save ();
	}

	static void Load( string loadedString )
	{
		// Any exception, such as a too-short string, ends loading at that step without reporting;
		// fields assigned so far keep their new values and the rest, including the inventory, keep
		// their previous ones.
		try {
			// Fields are positional: version, cash, premium, level, xp, premium flag, tank flag,
			// then mechanic races at index 8; index 7 is not read, since fuel comes from its own
			// PlayerPrefs key.
			int[] info = Helper.ParseStringToIntArray( loadedString, '.' );
			int version = info[0];
			Cash = info[1];
			PremiumCurrency = info[2];
			Level = info[3];
			Xp = info[4];
			PremiumMode = info[5] == 1;
			FuelTankExtension = info[6] == 1;
			MechanicRaces = info[8];
			// Length checks let shorter strings from earlier formats load; absent trailing fields
			// keep their current values.
			if (info.Length > 9)
				UnlimitedFuel = info [9] == 1;
			if (info.Length > 10)
				VersusCurrency = info [10];
			if (info.Length > 11)
				ReceivedRewardForFacebook = info [11] == 1;

			Name = SaveManager.Instance.GetString( NamePrefsKey );
			PlayfabCustomId = SaveManager.Instance.GetString( PlayfabCustomIdPrefsKey );

			// Runs after the fields are assigned, because the migration adds to the loaded
			// VersusCurrency.
			UpdateSaveFromVersion(version);

            // inventory
            Game.Inventory inventoryFromJson = Game.Inventory.FromJson(SaveManager.Instance.GetString(InvPrefsKey));
            inventory = inventoryFromJson != null ? inventoryFromJson : new Game.Inventory();

        } catch( Exception ) {
		} 
	}

	public static void Load()
	{
		string save = SaveManager.Instance.GetString( PrefsKey );
		// An empty or absent save means a new player; Reset sets defaults but does not save them.
		if (!string.IsNullOrEmpty (save))
			Load (save);
		else
			Reset ();
	}

    static string GetSaveString()
	{
		// Field order must match the indices Load reads, with bools written as bits through ToBit;
		// appended fields stay readable from older strings thanks to Load's length checks.
		string str = Version  + "."
					 + Cash  + "."
					 + PremiumCurrency  + "."
					 + Level  + "."
					 + Xp  + "."
                     + PremiumMode.ToBit() + "."
                     + FuelTankExtension.ToBit() + "."
					 + Fuel  + "."
					 + MechanicRaces  + "."
					 + UnlimitedFuel.ToBit() + "."
					// separated with "."
					 + VersusCurrency + "."
					 + ReceivedRewardForFacebook.ToBit();
		return str;
	}
	
	private static void Save()
	{
		// Each call rewrites all five keys, not only the part that changed.
		SaveManager.Instance.SetString( PrefsKey, GetSaveString() );
		SaveManager.Instance.SetString ( LevelPrefsKey, Level.ToString() );
		SaveManager.Instance.SetString( NamePrefsKey, Name);
		SaveManager.Instance.SetString( PlayfabCustomIdPrefsKey, PlayfabCustomId);

		// inventory
		SaveManager.Instance.SetString ( InvPrefsKey, inventory.ToJson() );
	}

	public static void Reset()
	{
		// The tank flag is cleared before Fuel is set, so MaxFuel is 10 here. Nothing is saved;
		// the first mutator that calls Save writes these defaults.
		StartingCurrencyData startingCurrency = GameData.instance.startingCurrency;
		Cash = startingCurrency.cashAmount;
		PremiumCurrency = startingCurrency.premiumAmount;
		VersusCurrency = startingCurrency.versusAmount;
		FuelTankExtension = false;
		UnlimitedFuel = false;
		Fuel = MaxFuel;
		Level = 1;
		Xp = 0;
		PremiumMode = false;
		MechanicRaces = 0;
		ReceivedRewardForFacebook = false;
		Name = string.Empty;
		PlayfabCustomId = null;

		// inventory
		inventory.Clear();
	}

	// VERSION CONTROL
	static void UpdateSaveFromVersion( int version )
	{
		// Saves at the current version need nothing; version 1 and lower gain the starting versus
		// amount on top of whatever was loaded.
		if (version == Version)
			return;
		if (version <= 1) {
			VersusCurrency += GameData.instance.startingCurrency.versusAmount;
		}
	}

	public static string GetTag()
	{
		return "[PlayerData] ";
	}
	
	public static string GetTag(string subtag)
	{
		return "[PlayerData/" + subtag + "] ";
	}


	#region debug methods
	
    public static void DebugClear()
    {
        // Clears balances, fuel, unlimited fuel and inventory but leaves level, Xp and the other
        // flags.
        Cash = 0;
        PremiumCurrency = 0;
		VersusCurrency = 0;
        // Setting Fuel writes PlayerPrefs at once; the other values persist through the Save at
        // the end.
        Fuel = 0;
        UnlimitedFuel = false;

		// Inventory
        inventory.Clear();

        EventExtensions.EventExtensions.Fire(ChangedEvent);
		Save();
    }

    public static void DebugSet( int cash, int premium)
    {
        // Only fires ChangedEvent; these values persist with the next Save from another method.
        Cash = cash;
        PremiumCurrency = premium;
		EventExtensions.EventExtensions.Fire(ChangedEvent);
    }

	#endregion
}
