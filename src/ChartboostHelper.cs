/// <summary>
/// The game's side of Chartboost for the transition screen: whether an ad or a cross promotion is
/// cached for it, and caching the cross promotion for a later transition.
/// </summary>
public class ChartboostHelper
{
	const string TransitionAdLocation = "transition ad";
	const string TransitionCrossPromoLocation = "transition crosspromo";

	static ChartboostHelper sharedInstance_;

	public static ChartboostHelper sharedInstance()
	{
		if (sharedInstance_ == null)
			sharedInstance_ = new ChartboostHelper();
		return sharedInstance_;
	}

	public bool isTransitionAdAvailable
	{
		get { return Chartboost.hasCachedInterstitial(TransitionAdLocation); }
	}

	public bool isTransitionCrossPromoAvailable
	{
		get { return Chartboost.hasCachedInterstitial(TransitionCrossPromoLocation); }
	}

	public void cacheTransitionCrossPromo()
	{
		Chartboost.cacheInterstitial(TransitionCrossPromoLocation);
	}
}
