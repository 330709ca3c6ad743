// Stand-in for the Chartboost ad service (its Unity plugin): it never has an ad cached, so nothing is
// shown and no interstitial ever finishes.
using System;

public static class Chartboost
{
	public static event Action<string> didFinishInterstitialEvent
	{
		add { }
		remove { }
	}

	public static bool hasCachedInterstitial(string location)
	{
		return false;
	}

	public static void cacheInterstitial(string location)
	{
	}

	public static void showInterstitial(string location)
	{
	}
}
