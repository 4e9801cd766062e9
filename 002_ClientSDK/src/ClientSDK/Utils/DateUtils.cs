/*
 * Keeps one shared offset between the local UTC clock and the server clock. Setting ServerTime
 * stores the offset and marks it valid, and reading ServerTime applies the offset to the current
 * clock.
 */
using System;

namespace ClientSDK.Utils
{
	/// <summary>
	/// Some helpers for dealing with DateTimes.
	/// </summary>
	public static class DateUtils
	{
		static TimeSpan _serverTimeOffset = new TimeSpan(0);
		static bool _isServerTimeValid = false;
		public static bool IsServerTimeValid
		{
			get { return _isServerTimeValid; }
		}

		public static void InvalidateServerTime()
		{
			_isServerTimeValid = false;
		}

		public static DateTime ServerTime
		{
			get { return DateTime.UtcNow.Subtract(_serverTimeOffset); }
			set 
			{ 
				// Example: local 12:00:05 and server 12:00:00 give an offset of 5 s, so a later
				// read at local 12:01:05 returns 12:01:00.
				_serverTimeOffset = DateTime.UtcNow.Subtract(value);
				_isServerTimeValid = true;
			}
		}
	}
}
