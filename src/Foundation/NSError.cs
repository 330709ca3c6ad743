namespace Foundation{
    /// <summary>
    /// Empty type carrying no error details.
    /// </summary>
    public class NSError:NSObject
    {
    }
}
