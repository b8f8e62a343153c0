// Stand-in for the platform side that JNIBridge calls: the battery level comes from the
// MONITOR_BATTERY setting, the market page and ads are printed, and billing always answers unpaid.
using UnityEngine;

public static class Platform
{
	public static float GetBatteryLevel()
	{
		float level;
		return float.TryParse(Settings.Get("MONITOR_BATTERY"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out level) ? level : 1f;
	}

	public static void ShowMarketPage()
	{
		Debug.Log("Market: the app's page opens");
	}

	public static void ShowAd(bool visible)
	{
		Debug.Log(visible ? "Ad: shown" : "Ad: hidden");
	}

	/// <summary>The store knows of no purchase.</summary>
	public static bool IsPurchased(int productId)
	{
		return false;
	}

	/// <summary>No payment can be made here: every purchase ends unpaid.</summary>
	public static bool Purchase(int productId)
	{
		Debug.Log("Billing: product " + productId + " was not paid");
		return false;
	}
}
