/*
 * Plain holder for hour, minute and second values with getter and setter methods. Every field
 * defaults to 0, and the setters store values without range checks.
 */
namespace Foundation  {
    public class NSDateComponents
    {
        private int hourUnits;
        private int minuteUnits;
        private int secondUnits;

        public int hour()
        {
            return hourUnits;
        }

        public int minute()
        {
            return minuteUnits;
        }

        public int second()
        {
            return secondUnits;
        }

        public void setHour(int v)
        {
            hourUnits = v;
        }

        public void setMinute(int v)
        {
            minuteUnits = v;
        }

        public void setSecond(int v)
        {
            secondUnits = v;
        }

    }
}
