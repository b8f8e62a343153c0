using UnityEngine;

/// <summary>
/// Bridge to the platform: store, market page and battery. The store's answers come back through
/// Game.SwitchToProductAcquired: 0 when product 0 is owned, -1 when it is not.
/// </summary>
public class JNIBridge
{
	public bool isProduct0Acquired;

	private Game game;

	public JNIBridge(Game g)
	{
		game = g;
		isProduct0Acquired = false;
	}

	/// <summary>
	/// Asks the store whether product 0 is owned.
	/// </summary>
	public void QueryProducts()
	{
		game.SwitchToProductAcquired(Platform.IsPurchased(0) ? 0 : -1);
	}

	public void BuyProduct(int id)
	{
		game.SwitchToProductAcquired(Platform.Purchase(id) ? id : -1);
	}

	public void ShowMarketDialog()
	{
		Platform.ShowMarketPage();
	}

	public float GetBatteryLevel()
	{
		return Platform.GetBatteryLevel();
	}
}
