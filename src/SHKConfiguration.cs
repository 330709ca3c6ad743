/// <summary>
/// Shared configuration. sharedInstance creates one lazily with a null config on the first call,
/// while sharedInstanceWithConfigurator replaces the shared instance on every call, so whichever
/// ran last wins.
/// </summary>
public class SHKConfiguration
{
	static SHKConfiguration sharedInstance_;
	
	protected DefaultSHKConfigurator config;
	
  public SHKConfiguration(DefaultSHKConfigurator config) : this()
  {
		this.config = config;
	}
  
  public SHKConfiguration()
  {
	  
	}
	
	public static SHKConfiguration sharedInstance()
	{
		if (sharedInstance_ == null)
		{
			sharedInstance_ = new SHKConfiguration();
		}
		return sharedInstance_;
	}
	
	public static SHKConfiguration sharedInstanceWithConfigurator(DefaultSHKConfigurator config)
	{
	   sharedInstance_ = new SHKConfiguration(config);
	   return sharedInstance_;
  }
}
