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
}
