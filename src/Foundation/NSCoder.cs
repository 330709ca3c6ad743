/*
 * Abstract base for coders. Its protected constructor allows instances only through subclasses.
 */
namespace Foundation
{      
    public abstract class NSCoder:NSObject
    {
        protected NSCoder()
        { }
    }
}
