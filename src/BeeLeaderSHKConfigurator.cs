using System;
using Foundation;
using UIKit;

public class BeeLeaderSHKConfigurator : DefaultSHKConfigurator
{
    #region Abstract
    /*
	 App Name, e.g. My App Tuts
	 */
    string appName()
    {
        // Name ShareKit shows for the app in shared posts.
        return "Bee Leader";
    }

    /*
	 Required. It is the link to your app product site.
	 */
    string appURL()
    {
        return "http://www.hivecraft.example/beeleader";
    }

    // Facebook ---------

    /*
	 These are the App ID and Local App ID hereby provided by Facebook SDK, including obj-C Developers Kit + PHP Library, Unity, Android, etc.
	 They will be only used if you use Facebook iOS SDK.
	 */
    string facebookAppId()
    {
        // Only used when sharing through the Facebook iOS SDK; the value returned here is a
        // placeholder.
        return "YOUR_FACEBOOK_APP_ID";
    }

    string facebookLocalAppId()
    {
        return string.Empty;
    }

    // Twitter ----------

    /*
	 Required to use Twitter; Your Twitter app consumer key and secret.
	 */
    string twitterConsumerKey()
    {
        // Twitter sharing needs both the consumer key and the secret returned below.
        return "YOUR_TWITTER_CONSUMER_KEY";
    }

    string twitterSecret()
    {
        return "YOUR_TWITTER_CONSUMER_SECRET";
    }

    /*
	 If you want the app sending "Tweet with Image" tweets this url will be the final long link end in the tweet's content.
	 If you do not use "Short URL with https://bit.ly" feature this option will not work.
	 */
    string twitterCallbackUrl()
    {
        return "http://www.hivecraft.example/beeleader/game";
    }

    /*
	 If you set this value to 1 shkTwitterForm shows username and password field.
	 This feature is only for customers who use XAuth capability.
	 Please make sure this feature was previously enabled by Twitter Support.
	 Default value is 0.
	 */
    int twitterUseXAuth()
    {
        // 0 keeps XAuth off, so the Twitter form shows no username or password fields.
        return 0;
    }

    /*
	 This is the Config of the user name for xAuth properties.
	 Notes: It will be only used for what you enabled "Login with full account" feature in "Advanced" tab in site configurations page.
	 */
    string twitterUsername()
    {
        return string.Empty;
    }

    string barStyle()
    {
        return "UIBarStyleDefault";
    }
    #endregion

    #region Optional settings
    /*
	 You can set UINavigationBar tint for every view controller.
	 */
    UIColor barTintForView(UIKit.UIViewController vc)
    {
        // RGB components are in the 0–1 range, a dark brown tint.
        return UIKit.UIColor.colorWithRedGreenBlueAlpha(0.2f, 0.12941177f, 0.12156863f, 1f);
    }

    UIColor formFontColor()
    {
        // Returning null leaves ShareKit's default form colour.
        return null;
    }

    UIColor formBackgroundColor()
    {
        return null;
    }

    string modalPresentationStyle()
    {
        return "UIModalPresentationFormSheet";
    }

    string modalTransitionStyle()
    {
        return "UIModalTransitionStyleCoverVertical";
    }

    /*
	 If this method is not implemented the default behavior is showing all sharers in Action Sheet.
	 */
    int shareMenuAlphabeticalOrder()
    {
        // 0 keeps the sharer menu in its configured order rather than sorting it alphabetically.
        return 0;
    }

    /* 
	 Some of sharers could be configured to remove "Shared with Signature" message and link to development website.
	 By default the link and message appear.
	 */
    int sharedWithSignature()
    {
        // 0 turns off the "Shared with" signature and link on sharers that support it.
        return 0;
    }

    string sharersPlistName()
    {
        return "SHKSharers.plist";
    }

    /*
	 Show more button in ActionSheet menu. Default value is true. When the user tap the More button, the full list of sharers will be appear.
	 NOTE: THIS WILL ONLY WORK IF YOU CONFIGURE BUT NOT FULLY IMPLEMENTING THE SHKSHARERS.PLIST BY SPECIFIYING DEFAULT FAVORITES
	 */
    bool showActionSheetMoreButton()
    {
        return true;
    }

    int maxFavCount()
    {
        // At most three favourite sharers are listed before the More button.
        return 3;
    }
    #endregion
}
