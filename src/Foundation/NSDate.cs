/*
 * Captures the local current time at construction. Time exposes that value inside the assembly,
 * where NSCalendar reads it.
 */
using System;

namespace Foundation
{
    public class NSDate:NSObject
    {
        DateTime dateTime = DateTime.Now;

        internal DateTime Time
        {
            get
            {
                return dateTime;
            }
        }

        public static NSDate date()
        {
            return new NSDate();
        }
    }
}
