/*
 * Holds shareable content in public fields; imageTitle builds a new item whose title is set from
 * the given string.
 */
using UIKit;
using Foundation;

public class SHKItem : NSObject
{
		public string title;
		public string text;
		public NSURL URL;
		public string tags;

		public SHKItem ()
		{
				
		}

		internal static SHKItem imageTitle (UIImage screenshot, string title)
		{
				return new SHKItem () { title = title };
		}
}
