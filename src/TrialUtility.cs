using System;

public static class TrialUtility
{
	public static Action FullGamePurchased;

	public static bool GameIsInTrialMode
	{
		get { return false; }
	}

	/// <summary>
	/// Raises FullGamePurchased on any change. isTrialMode is never read.
	/// </summary>
	public static void OnLicenseChanged(bool isTrialMode)
	{
		if(FullGamePurchased != null)
			FullGamePurchased();
	}

	/// <summary>
	/// Would ask the store for the full game. There is no store here, so the purchase never
	/// happens: the game stays unpaid, no licence changes and FullGamePurchased is not raised.
	/// </summary>
	public static void PurchaseFullGame()
	{
	}
}
