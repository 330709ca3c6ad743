namespace Foundation{
    /// <summary>
    /// Carries its details only in userInfo, which is empty unless given.
    /// </summary>
    public class NSError:NSObject
    {
        private NSDictionary userInfo_;

        public NSError()
        {
            userInfo_ = new NSDictionary();
        }

        public NSError(NSDictionary userInfo)
        {
            userInfo_ = userInfo;
        }

        public NSDictionary userInfo()
        {
            return userInfo_;
        }
    }
}
