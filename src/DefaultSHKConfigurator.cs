/// <summary>
/// Configurator type with only an empty constructor; SHKConfiguration keeps an instance of it.
/// </summary>
public class DefaultSHKConfigurator
{
	public DefaultSHKConfigurator()
	{
	}
}
