/*
 * Builds NSDateComponents from an NSDate, filling the hour, minute or second from the date's local
 * DateTime.
 */
namespace Foundation  {   
    public class NSCalendar
    {
        public static NSCalendar autoupdatingCurrentCalendar() 
        {
            return new NSCalendar();
        }

        public NSDateComponents components(NSCalendarUnit unitFlags, NSDate date)
        {
            NSDateComponents ret = new NSDateComponents();
            // Each check is an equality test, not a bit test. A value other than one of the three
            // single units fills nothing, and unfilled fields stay 0.
            if (unitFlags == NSCalendarUnit.Hour)
            {
                ret.setHour(date.Time.Hour);
            }
            if (unitFlags == NSCalendarUnit.Minute)
            {
                ret.setMinute(date.Time.Minute);
            }
            if (unitFlags == NSCalendarUnit.Second)
            {
                ret.setSecond(date.Time.Second);
            }

            return ret;
        }
    }
}
