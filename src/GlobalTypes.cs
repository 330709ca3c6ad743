/// <summary>
/// Declares a touch with an integer identity, plus empty NSView and NSZone classes.
/// </summary>
public class NSTouch : Foundation.NSObject
{
	public int identity;
}

public class NSView
{
}

public class NSZone
{
}
