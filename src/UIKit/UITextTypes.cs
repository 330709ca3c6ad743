namespace UIKit
{
	public enum NSLineBreakMode
	{
		WordWrapping = 0,
		CharWrapping = 1,
		Clipping = 2,
		TruncatingHead = 3,
		TruncatingTail = 4,
		TruncatingMiddle = 5
	}

	/// <summary>
	/// Same values as UITextAlignment, so one casts to the other.
	/// </summary>
	public enum NSTextAlignment
	{
		Left = 0,
		Center = 1,
		Right = 2
	}

	public enum UITextAlignment
	{
		Left = 0,
		Center = 1,
		Right = 2
	}
}
