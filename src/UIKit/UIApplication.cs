/*
 * Declares device idioms and screen orientations; LandscapeRight is 3 and LandscapeLeft is 4.
 */
namespace UIKit
{
	public enum UIUserInterfaceIdiom
	{
		Phone,
		Pad
	}

	public enum UIInterfaceOrientation
	{
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 4,
		LandscapeRight = 3
	}

}
