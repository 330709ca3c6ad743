namespace Foundation
{
	/// <summary>
	/// Flags; each NS...CalendarUnit name is the older spelling of the same bit.
	/// </summary>
	[System.Flags]
	public enum NSCalendarUnit
	{
		Year = 4,
		Month = 8,
		Day = 16,
		Hour = 32,
		Minute = 64,
		Second = 128,
		NSYearCalendarUnit = Year,
		NSMonthCalendarUnit = Month,
		NSDayCalendarUnit = Day,
		NSHourCalendarUnit = Hour,
		NSMinuteCalendarUnit = Minute,
		NSSecondCalendarUnit = Second
	}

	public enum NSStringEncoding
	{
		UTF8 = 4
	}
}
