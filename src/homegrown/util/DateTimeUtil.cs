using System;

namespace homegrown.util
{
	/// <summary>
	/// DateTime.MinValue stands for "no date" where a DateTime can't be null.
	/// </summary>
	public static class DateTimeUtil
	{
		public static readonly DateTime NullDateTime = DateTime.MinValue;

		public static bool IsNullDateTime(DateTime d)
		{
			return d == NullDateTime;
		}

		public static bool IsEmpty(DateTime d)
		{
			return IsNullDateTime(d);
		}
	}
}
