/*
 * Keeps six lifetime purchase and visit totals in PlayerPrefs, each property reading and writing
 * its own key.
 */
using UnityEngine;

public class AdditionalAnalyticsData : MonoBehaviour {

	public static int TotalRefillsBought{
		// Each set calls PlayerPrefs.Save right away, so an increment such as TotalRefillsBought++
		// costs a read plus a save, and a key never written reads as 0.
		set { PlayerPrefs.SetInt("AADRefills", value); PlayerPrefs.Save(); }
		get { return PlayerPrefs.GetInt("AADRefills"); }
	}

	public static int TotalMechanicBoosts1Bought{
		set { PlayerPrefs.SetInt("AADMech1", value); PlayerPrefs.Save(); }
		get { return PlayerPrefs.GetInt("AADMech1"); }
	}

	public static int TotalMechanicBoosts2Bought{
		set { PlayerPrefs.SetInt("AADMech2", value); PlayerPrefs.Save(); }
		get { return PlayerPrefs.GetInt("AADMech2"); }
	}

	public static int TotalMechanicBoosts3Bought{
		set { PlayerPrefs.SetInt("AADMech3", value); PlayerPrefs.Save(); }
		get { return PlayerPrefs.GetInt("AADMech3"); }
	}

	public static int TotalStarterPacksPurchases{
		set { PlayerPrefs.SetInt("AADStarterPacks", value); PlayerPrefs.Save(); }
		get { return PlayerPrefs.GetInt("AADStarterPacks"); }
	}

	public static int TotalShopVisits{
		set { PlayerPrefs.SetInt("AADShopVisits", value); PlayerPrefs.Save(); }
		get { return PlayerPrefs.GetInt("AADShopVisits"); }
	}

}
